/*
 * Wraps a joint that holds two bodies at a set relative position and rotation. Settings come from
 * a shared asset when one is assigned, or else from the inline m_Definition. Reads go through
 * activeDefinition and writes go through editTarget, so both use the same source. Building or
 * reapplying the joint resolves a copy of the settings against the actual bodies through
 * ConfigureAutoAnchors. After a valid build with automatic anchors, the joint's resulting anchors
 * go to CaptureResolvedAnchors.
 */
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Component that manages a <see cref="PhysicsRelativeJoint"/> between two <see cref="PhysicsBody"/>s.<br/>
    /// Relative joints control the relative position and rotation between two <see cref="PhysicsBody"/>s.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Relative", 44)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintRelative : PhysicsConstraint
    {
        /// <summary>
        /// Ignored whenever m_DefinitionAsset is set, though it stays serialized.
        /// </summary>
        [SerializeField] internal PhysicsRelativeJointDefinition m_Definition = PhysicsRelativeJointDefinition.defaultDefinition;
        [SerializeField] private PhysicsConstraintRelativeDefinition m_DefinitionAsset;

        /// <summary>
        /// Returns the underlying <see cref="PhysicsRelativeJoint"/>.
        /// </summary>
        /// <returns>The <see cref="PhysicsRelativeJoint"/>.</returns>
        public PhysicsRelativeJoint GetJoint()
        {
            // With no joint, the default value is returned and no cast happens.
            if (!hasJoint) return default;
            return (PhysicsRelativeJoint)joint;
        }

        /// <summary>
        /// The relative joint creation definition (inline mode).
        /// </summary>
        public PhysicsRelativeJointDefinition definition
        {
            get => m_Definition;
            set => m_Definition = value;
        }

        /// <summary>
        /// Optional shared definition asset. When assigned all instances of this component will be driven by the same definition.
        /// </summary>
        public PhysicsConstraintRelativeDefinition definitionAsset {
            get => m_DefinitionAsset;
            set => m_DefinitionAsset = value;
        }

        /// <summary>
        /// Resolved relative definition — returns <see cref="definitionAsset"/> contents if an asset is assigned;
        /// otherwise the inline <see cref="definition"/>.
        /// </summary>
        public PhysicsRelativeJointDefinition activeDefinition
        {
            get => m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;
        }

        /// <summary>
        /// Gives a reference into the asset's value or into m_Definition, so anchor writes change
        /// stored data in place, including an asset that other components share.
        /// </summary>
        private ref PhysicsRelativeJointDefinition editTarget =>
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
        /// These reflect the stored flags, which can differ from those ResolveDefinition produces
        /// for a given body pair.
        /// </summary>
        internal override bool autoAnchorA => activeDefinition.autoAnchorA;
        internal override bool autoAnchorB => activeDefinition.autoAnchorB;

        protected internal override PhysicsAssetBase definitionAssetBase => m_DefinitionAsset;

        /// <summary>
        /// Copies activeDefinition first, so the per-pair bodies and anchors never leak into the
        /// stored settings.
        /// </summary>
        private PhysicsRelativeJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var resolved = activeDefinition;
            resolved.bodyA = bodyA;
            resolved.bodyB = bodyB;
            var anchorA = resolved.localAnchorA;
            var anchorB = resolved.localAnchorB;
            // Anchors are passed by ref and may be replaced; the auto flags written back come from
            // this call.
            ConfigureAutoAnchors(bodyA, bodyB, ref anchorA, ref anchorB, out var autoA, out var autoB);
            resolved.localAnchorA = anchorA;
            resolved.localAnchorB = anchorB;
            resolved.autoAnchorA = autoA;
            resolved.autoAnchorB = autoB;
            return resolved;
        }

        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var created = PhysicsRelativeJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));
            // A failed creation skips the capture. The test reads the stored flags, not the
            // resolved ones.
            if (created.isValid && (activeDefinition.autoAnchorA || activeDefinition.autoAnchorB))
                CaptureResolvedAnchors(bodyA, bodyB, created.localAnchorA, created.localAnchorB);
            return created;
        }

        /// <summary>
        /// Expects joint to already be a relative joint, and re-resolves with its existing bodies
        /// before assigning the whole definition.
        /// </summary>
        private protected override void ApplyDefinitionToJoint()
        {
            var relative = (PhysicsRelativeJoint)joint;
            relative.definition = ResolveDefinition(relative.bodyA, relative.bodyB);
        }
    }
}
