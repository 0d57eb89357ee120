/*
 * Wraps a two-body wheel joint whose settings come from a shared asset when one is assigned, or
 * else from the inline m_Definition. Reads go through activeDefinition and writes through
 * editTarget. ResolveDefinition works on a copy: ConfigureAutoAnchors runs first, then
 * ConfigureAutoAxis sees the adjusted anchors. After a valid build, automatic anchors or axis pass
 * the joint's anchors to CaptureResolvedAnchors. Outside play mode, with automatic axis and no
 * asset, only anchor A's rotation is copied back into m_Definition, unlike the slider, which
 * copies both.
 */
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Component that manages a <see cref="PhysicsWheelJoint"/> between two <see cref="PhysicsBody"/>s.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Wheel", 46)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintWheel : PhysicsConstraint
    {
        /// <summary>
        /// Ignored while an asset is assigned, and it is the only target of the edit-mode rotation
        /// write-back.
        /// </summary>
        [SerializeField] internal PhysicsWheelJointDefinition m_Definition = PhysicsWheelJointDefinition.defaultDefinition;
        [SerializeField] private PhysicsConstraintWheelDefinition m_DefinitionAsset;

        /// <summary>
        /// Returns the underlying <see cref="PhysicsWheelJoint"/>.
        /// </summary>
        /// <returns>The <see cref="PhysicsWheelJoint"/>.</returns>
        public PhysicsWheelJoint GetJoint()
        {
            // With no joint, returns the default value and does not cast.
            if (!hasJoint) return default;
            return (PhysicsWheelJoint)joint;
        }

        /// <summary>
        /// The wheel joint creation definition (inline mode).
        /// </summary>
        public PhysicsWheelJointDefinition definition
        {
            get => m_Definition;
            set => m_Definition = value;
        }

        /// <summary>
        /// Optional shared definition asset. When assigned all instances of this component will be driven by the same definition.
        /// </summary>
        public PhysicsConstraintWheelDefinition definitionAsset {
            get => m_DefinitionAsset;
            set => m_DefinitionAsset = value;
        }

        /// <summary>
        /// Resolved wheel definition — returns <see cref="definitionAsset"/> contents if an asset is assigned;
        /// otherwise the inline <see cref="definition"/>.
        /// </summary>
        public PhysicsWheelJointDefinition activeDefinition
        {
            get => m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;
        }

        /// <summary>
        /// Reference into the active stored definition, so writes reach m_Definition or the shared
        /// asset directly.
        /// </summary>
        private ref PhysicsWheelJointDefinition editTarget =>
            ref (m_DefinitionAsset != null ? ref m_DefinitionAsset.value : ref m_Definition);

        internal override PhysicsTransform localAnchorA
        {
            get => activeDefinition.localAnchorA;
            set => editTarget.localAnchorA = value;
        }

        internal override PhysicsTransform localAnchorB
        {
            get => activeDefinition.localAnchorB;
            set => editTarget.localAnchorB = value;
        }

        internal override bool autoAnchorA => activeDefinition.autoAnchorA;
        internal override bool autoAnchorB => activeDefinition.autoAnchorB;
        /// <summary>
        /// Stored flag, possibly different from the axis flag ResolveDefinition places in its copy.
        /// </summary>
        internal override bool autoAxis => activeDefinition.autoAxis;

        /// <summary>
        /// Translation limits read from the active source and write through editTarget.
        /// </summary>
        internal float localLowerTranslation
        {
            get => activeDefinition.lowerTranslationLimit;
            set => editTarget.lowerTranslationLimit = value;
        }

        internal float localUpperTranslation
        {
            get => activeDefinition.upperTranslationLimit;
            set => editTarget.upperTranslationLimit = value;
        }

        protected internal override PhysicsAssetBase definitionAssetBase => m_DefinitionAsset;

        /// <summary>
        /// Starts from a copy of activeDefinition, so nothing resolved here reaches stored
        /// settings.
        /// </summary>
        private PhysicsWheelJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var resolved = activeDefinition;
            resolved.bodyA = bodyA;
            resolved.bodyB = bodyB;
            var anchorA = resolved.localAnchorA;
            var anchorB = resolved.localAnchorB;
            ConfigureAutoAnchors(bodyA, bodyB, ref anchorA, ref anchorB, out var autoA, out var autoB);
            // Runs after the anchor step on the same anchors, and passes false where the slider
            // passes true.
            ConfigureAutoAxis(bodyA, bodyB, false, ref anchorA, ref anchorB, out var autoAxis);
            resolved.localAnchorA = anchorA;
            resolved.localAnchorB = anchorB;
            resolved.autoAnchorA = autoA;
            resolved.autoAnchorB = autoB;
            resolved.autoAxis = autoAxis;
            return resolved;
        }

        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var created = PhysicsWheelJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));
            // An invalid joint returns immediately, with no capture and no write-back.
            if (!created.isValid)
                return created;
            // The axis flag is included because the axis step may alter the anchors that are
            // captured.
            if (activeDefinition.autoAnchorA || activeDefinition.autoAnchorB || activeDefinition.autoAxis)
                CaptureResolvedAnchors(bodyA, bodyB, created.localAnchorA, created.localAnchorB);

            // Play mode never writes back to m_Definition.
            if (!Application.isPlaying)
            {
                // With an asset assigned, nothing is written, so the shared data stays as
                // authored.
                if (activeDefinition.autoAxis && !hasDefinitionAsset)
                {
                    // Only anchor A's rotation is replaced; its position and all of anchor B stay
                    // as stored. For example, a stored anchor A at (0, 1) keeps (0, 1) and takes
                    // the created joint's rotation.
                    var anchorA = m_Definition.localAnchorA;
                    anchorA.rotation = created.localAnchorA.rotation;
                    m_Definition.localAnchorA = anchorA;
                }
            }
            return created;
        }

        private protected override void ApplyDefinitionToJoint()
        {
            var wheel = (PhysicsWheelJoint)joint;
            wheel.definition = ResolveDefinition(wheel.bodyA, wheel.bodyB);
        }
    }
}
