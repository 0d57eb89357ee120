/*
 * Builds a fixed joint between two bodies from a definition taken from an assigned asset or,
 * failing that, from the inline field. ResolveDefinition fills in the bodies and runs the base
 * anchor handling. While playing, it reuses anchors the joint computed earlier for the same body
 * pair. In edit mode it copies the live joint's auto anchors when one exists. After creation,
 * BuildJoint captures the joint's anchors whenever an auto anchor was requested.
 * ApplyDefinitionToJoint pushes a freshly resolved definition onto the existing joint, leaving its
 * runtime state in place.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// The coding interface for a physics fixed joint represented by the physics constraint <see cref="PhysicsConstraintFixed"/>.
    /// </summary>
    /// <seealso cref="PhysicsFixedJoint"/>
    /// <seealso cref="PhysicsFixedJointDefinition"/>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Fixed", 41)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintFixed : PhysicsConstraint
    {
        /// <summary>
        /// The fallback definition used when no definition asset is assigned. The effective
        /// definition is computed by <see cref="activeDefinition"/>.
        /// </summary>
        /// <seealso cref="definitionAsset"/>
        /// <seealso cref="activeDefinition"/>
        public PhysicsFixedJointDefinition definition { get => m_Definition; set => m_Definition = value; }
        /// <summary>
        /// The fallback definition used when no definition asset is assigned.
        /// </summary>
        [SerializeField]
        internal PhysicsFixedJointDefinition m_Definition = PhysicsFixedJointDefinition.defaultDefinition;

        /// <summary>
        /// When set, this asset's value overrides the inline definition for reading and for
        /// editing.
        /// </summary>
        [SerializeField]
        private PhysicsConstraintFixedDefinition m_DefinitionAsset;

        /// <summary>
        /// Defines the physics fixed joint settings from an asset when provided; otherwise
        /// falls back to the serialized <see cref="definition"/> on this constraint.
        /// </summary>
        public PhysicsConstraintFixedDefinition definitionAsset { get => m_DefinitionAsset; set => m_DefinitionAsset = value; }

        /// <summary>
        /// The resolved definition for the fixed joint.
        /// </summary>
        public PhysicsFixedJointDefinition activeDefinition => (m_DefinitionAsset != null) ? m_DefinitionAsset.value : m_Definition;

        /// <summary>
        /// The effective definition the editor writes to: the asset value when an asset is assigned, else the inline definition.
        /// </summary>
        private ref PhysicsFixedJointDefinition editTarget => ref (m_DefinitionAsset != null) ? ref m_DefinitionAsset.value : ref m_Definition;

        /// <summary>
        /// The backing fixed joint, or a default joint when none exists.
        /// </summary>
        public PhysicsFixedJoint GetJoint() => (!hasJoint)? default : (PhysicsFixedJoint)joint;

        /// <summary>
        /// Setters write through editTarget. With an asset assigned they change the asset's value,
        /// which every constraint referencing that asset reads.
        /// </summary>
        internal override PhysicsTransform localAnchorA { get => activeDefinition.localAnchorA; set => editTarget.localAnchorA = value; }
        internal override PhysicsTransform localAnchorB { get => activeDefinition.localAnchorB; set => editTarget.localAnchorB = value; }
        internal override bool autoAnchorA => activeDefinition.autoAnchorA;
        internal override bool autoAnchorB => activeDefinition.autoAnchorB;

        protected internal override PhysicsAssetBase definitionAssetBase => m_DefinitionAsset;

        /// <summary>
        /// Starts from activeDefinition, then replaces the bodies and applies the base anchor
        /// rules. A play-mode cache hit for the same pair clears the auto flags and supplies the
        /// captured anchors.
        /// </summary>
        private PhysicsFixedJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var definition = activeDefinition;
            definition.bodyA = bodyA;
            definition.bodyB = bodyB;

            var localAnchorA = definition.localAnchorA;
            var localAnchorB = definition.localAnchorB;
            ConfigureAutoAnchors(bodyA, bodyB, ref localAnchorA, ref localAnchorB, out var resolveAutoAnchorA, out var resolveAutoAnchorB);
            definition.localAnchorA = localAnchorA;
            definition.localAnchorB = localAnchorB;
            definition.autoAnchorA = resolveAutoAnchorA;
            definition.autoAnchorB = resolveAutoAnchorB;
            return definition;
        }

        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            // The new joint is created in body A's world. TryResolveBodies has already checked
            // that both bodies share that world.
            var joint = PhysicsFixedJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));
            if (joint.isValid)
            {
                // The decision uses the requested flags, so a rebuild on the same pair captures
                // the same anchors again. Outside play mode CaptureResolvedAnchors stores nothing.
                if (activeDefinition.autoAnchorA || activeDefinition.autoAnchorB)
                {
                    CaptureResolvedAnchors(bodyA, bodyB, joint.localAnchorA, joint.localAnchorB);
                }
            }
            return joint;
        }

        private protected override void ApplyDefinitionToJoint()
        {
            var joint = (PhysicsFixedJoint)this.joint;
            // Resolved against the joint's current bodies, so cached or live anchors are preserved
            // rather than reset to the stored values.
            joint.definition = ResolveDefinition(joint.bodyA, joint.bodyB);
        }
    }
}
