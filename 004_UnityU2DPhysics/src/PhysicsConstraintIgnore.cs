/*
 * Wraps a joint that only pairs two bodies, with settings taken from a shared asset when one is
 * assigned and from the inline m_Definition otherwise. Unlike the anchored constraints, it has no
 * anchor, axis or limit accessors. ResolveDefinition only attaches the two bodies to a copy of the
 * active settings, and that copy is used both to create the joint and to refresh an existing one.
 */
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Component that manages a <see cref="PhysicsIgnoreJoint"/> between two <see cref="PhysicsBody"/>s.<br/>
    /// Ignore constraints prevent two <see cref="PhysicsBody"/>s from colliding with one another.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Ignore", 43)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintIgnore : PhysicsConstraint
    {
        [SerializeField] internal PhysicsIgnoreJointDefinition m_Definition = PhysicsIgnoreJointDefinition.defaultDefinition;
        [SerializeField] private PhysicsConstraintIgnoreDefinition m_DefinitionAsset;

        /// <summary>
        /// Returns the underlying <see cref="PhysicsIgnoreJoint"/>.
        /// </summary>
        /// <returns>The <see cref="PhysicsIgnoreJoint"/>.</returns>
        public PhysicsIgnoreJoint GetJoint()
        {
            // Returns the default value when no joint exists, without casting.
            if (!hasJoint) return default;
            return (PhysicsIgnoreJoint)joint;
        }

        /// <summary>
        /// The ignore joint creation definition (inline mode).
        /// </summary>
        public PhysicsIgnoreJointDefinition definition
        {
            get => m_Definition;
            set => m_Definition = value;
        }

        /// <summary>
        /// Optional shared definition asset. When assigned all instances of this component will be driven by the same definition.
        /// </summary>
        public PhysicsConstraintIgnoreDefinition definitionAsset {
            get => m_DefinitionAsset;
            set => m_DefinitionAsset = value;
        }

        /// <summary>
        /// Resolved ignore definition — returns <see cref="definitionAsset"/> contents if an asset is assigned;
        /// otherwise the inline <see cref="definition"/>.
        /// </summary>
        public PhysicsIgnoreJointDefinition activeDefinition
        {
            get => m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;
        }

        protected internal override PhysicsAssetBase definitionAssetBase => m_DefinitionAsset;

        /// <summary>
        /// Whether this constraint has authored local anchor data that can be matched against another constraint.
        /// </summary>
        public override bool hasAnchors => false;

        /// <summary>
        /// Modifies only a copy, so the stored inline or asset definition never receives the
        /// bodies.
        /// </summary>
        private PhysicsIgnoreJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var resolved = activeDefinition;
            resolved.bodyA = bodyA;
            resolved.bodyB = bodyB;
            return resolved;
        }

        /// <summary>
        /// The joint is created in bodyA's world, and nothing is captured afterwards because there
        /// are no anchors to resolve.
        /// </summary>
        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB) =>
            PhysicsIgnoreJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));

        /// <summary>
        /// Expects joint to hold an ignore joint, and reuses its current bodies when reapplying
        /// settings.
        /// </summary>
        private protected override void ApplyDefinitionToJoint()
        {
            var ignore = (PhysicsIgnoreJoint)joint;
            ignore.definition = ResolveDefinition(ignore.bodyA, ignore.bodyB);
        }
    }
}
