/*
 * Wraps a two-body hinge joint whose settings come from a shared asset when one is assigned, or
 * else from the inline m_Definition. Reads go through activeDefinition and writes go through
 * editTarget, so both use the same source. Creating or reapplying the joint passes a copy of those
 * settings through ResolveDefinition, which attaches the bodies and lets ConfigureAutoAnchors fill
 * in anchors. After a successful build with automatic anchors, the joint's own anchors are handed
 * to CaptureResolvedAnchors.
 */
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Component that manages a <see cref="PhysicsHingeJoint"/> between two <see cref="PhysicsBody"/>s.<br/>
    /// A hinge only allows two bodies to rotate about a point.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Hinge", 42)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintHinge : PhysicsConstraint
    {
        /// <summary>
        /// Used only while m_DefinitionAsset is null; assigning an asset keeps this value stored
        /// but ignored.
        /// </summary>
        [SerializeField] internal PhysicsHingeJointDefinition m_Definition = PhysicsHingeJointDefinition.defaultDefinition;
        [SerializeField] private PhysicsConstraintHingeDefinition m_DefinitionAsset;

        /// <summary>
        /// Returns the underlying <see cref="PhysicsHingeJoint"/>.
        /// </summary>
        /// <returns>The <see cref="PhysicsHingeJoint"/>.</returns>
        public PhysicsHingeJoint GetJoint()
        {
            // Without a joint the default value is returned and joint is never cast.
            if (!hasJoint) return default;
            return (PhysicsHingeJoint)joint;
        }

        /// <summary>
        /// The hinge joint creation definition (inline mode).
        /// </summary>
        public PhysicsHingeJointDefinition definition
        {
            get => m_Definition;
            set => m_Definition = value;
        }

        /// <summary>
        /// Optional shared definition asset. When assigned all instances of this component will be driven by the same definition.
        /// </summary>
        public PhysicsConstraintHingeDefinition definitionAsset {
            get => m_DefinitionAsset;
            set => m_DefinitionAsset = value;
        }

        /// <summary>
        /// Resolved hinge definition — returns <see cref="definitionAsset"/> contents if an asset is assigned;
        /// otherwise the inline <see cref="definition"/>.
        /// </summary>
        public PhysicsHingeJointDefinition activeDefinition
        {
            get => m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;
        }

        /// <summary>
        /// Returns a reference to the asset's value or to m_Definition, so the setters below change
        /// the stored definition in place. With an asset assigned, the change reaches every
        /// component reading that asset.
        /// </summary>
        private ref PhysicsHingeJointDefinition editTarget =>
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

        /// <summary>
        /// Reported from the stored definition, not from the flags ResolveDefinition computes for a
        /// particular body pair.
        /// </summary>
        internal override bool autoAnchorA => activeDefinition.autoAnchorA;
        internal override bool autoAnchorB => activeDefinition.autoAnchorB;

        /// <summary>
        /// Angle limits follow the same rule as the anchors: read from the active source, written
        /// through editTarget.
        /// </summary>
        internal float localLowerAngle
        {
            get => activeDefinition.lowerAngleLimit;
            set => editTarget.lowerAngleLimit = value;
        }

        internal float localUpperAngle
        {
            get => activeDefinition.upperAngleLimit;
            set => editTarget.upperAngleLimit = value;
        }

        protected internal override PhysicsAssetBase definitionAssetBase => m_DefinitionAsset;

        /// <summary>
        /// Works on a copy of activeDefinition, so the bodies and computed anchors never reach the
        /// stored definition.
        /// </summary>
        private PhysicsHingeJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var resolved = activeDefinition;
            resolved.bodyA = bodyA;
            resolved.bodyB = bodyB;
            var anchorA = resolved.localAnchorA;
            var anchorB = resolved.localAnchorB;
            // ConfigureAutoAnchors may rewrite both anchors and sets the auto flags that the joint
            // receives.
            ConfigureAutoAnchors(bodyA, bodyB, ref anchorA, ref anchorB, out var autoA, out var autoB);
            resolved.localAnchorA = anchorA;
            resolved.localAnchorB = anchorB;
            resolved.autoAnchorA = autoA;
            resolved.autoAnchorB = autoB;
            return resolved;
        }

        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var created = PhysicsHingeJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));
            // An invalid joint skips the capture. The test reads the stored auto flags, not the
            // ones placed in the resolved copy.
            if (created.isValid && (activeDefinition.autoAnchorA || activeDefinition.autoAnchorB))
                CaptureResolvedAnchors(bodyA, bodyB, created.localAnchorA, created.localAnchorB);
            return created;
        }

        /// <summary>
        /// Expects joint to hold a hinge, and re-resolves against the bodies it is already attached
        /// to before replacing its whole definition.
        /// </summary>
        private protected override void ApplyDefinitionToJoint()
        {
            var hinge = (PhysicsHingeJoint)joint;
            hinge.definition = ResolveDefinition(hinge.bodyA, hinge.bodyB);
        }
    }
}
