/*
 * Builds a distance joint between two bodies from a definition taken from an assigned asset or,
 * failing that, from the inline field. ResolveDefinition fills in the bodies, runs the base anchor
 * cache, then runs its own distance cache. While playing, it reuses an anchor or distance the
 * joint computed earlier for the same body pair. After creation, BuildJoint captures any
 * auto-computed anchors and distance for those later builds. In edit mode it writes the computed
 * distance back to the inline definition. ApplyDefinitionToJoint re-resolves the definition for
 * the live joint without rebuilding it.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// The coding interface for a physics distance joint represented by the physics constraint <see cref="PhysicsConstraintDistance"/>.
    /// </summary>
    /// <seealso cref="PhysicsDistanceJoint"/>
    /// <seealso cref="PhysicsDistanceJointDefinition"/>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Distance", 40)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintDistance : PhysicsConstraint
    {
        /// <summary>
        /// The fallback definition used when no definition asset is assigned. The effective
        /// definition is computed by <see cref="activeDefinition"/>.
        /// </summary>
        /// <seealso cref="definitionAsset"/>
        /// <seealso cref="activeDefinition"/>
        public PhysicsDistanceJointDefinition definition { get => m_Definition; set => m_Definition = value; }
        /// <summary>
        /// The fallback definition used when no definition asset is assigned.
        /// </summary>
        [SerializeField]
        internal PhysicsDistanceJointDefinition m_Definition = PhysicsDistanceJointDefinition.defaultDefinition;

        /// <summary>
        /// When set, this asset's value overrides the inline definition for reading and for
        /// editing.
        /// </summary>
        [SerializeField]
        private PhysicsConstraintDistanceDefinition m_DefinitionAsset;

        /// <summary>
        /// Defines the physics distance joint settings from an asset when provided; otherwise
        /// falls back to the serialized <see cref="definition"/> on this constraint.
        /// </summary>
        public PhysicsConstraintDistanceDefinition definitionAsset { get => m_DefinitionAsset; set => m_DefinitionAsset = value; }

        /// <summary>
        /// The resolved definition for the distance joint.
        /// </summary>
        public PhysicsDistanceJointDefinition activeDefinition => (m_DefinitionAsset != null) ? m_DefinitionAsset.value : m_Definition;

        /// <summary>
        /// The effective definition the editor writes to: the asset value when an asset is assigned, else the inline definition.
        /// </summary>
        private ref PhysicsDistanceJointDefinition editTarget => ref (m_DefinitionAsset != null) ? ref m_DefinitionAsset.value : ref m_Definition;

        /// <summary>
        /// The backing distance joint, or a default joint when none exists.
        /// </summary>
        public PhysicsDistanceJoint GetJoint() => (!hasJoint)? default : (PhysicsDistanceJoint)joint;

        /// <summary>
        /// Setters write through editTarget. With an asset assigned they change the asset's value,
        /// which every constraint referencing that asset reads.
        /// </summary>
        internal override PhysicsTransform localAnchorA { get => activeDefinition.localAnchorA; set => editTarget.localAnchorA = value; }
        internal override PhysicsTransform localAnchorB { get => activeDefinition.localAnchorB; set => editTarget.localAnchorB = value; }
        internal override bool autoAnchorA => activeDefinition.autoAnchorA;
        internal override bool autoAnchorB => activeDefinition.autoAnchorB;

        internal float localDistance { get => activeDefinition.distance; set => editTarget.distance = value; }
        internal float localMinDistance { get => activeDefinition.minDistanceLimit; set => editTarget.minDistanceLimit = value; }
        internal float localMaxDistance { get => activeDefinition.maxDistanceLimit; set => editTarget.maxDistanceLimit = value; }

        protected internal override PhysicsAssetBase definitionAssetBase => m_DefinitionAsset;

        /// <summary>
        /// Starts from activeDefinition, so the asset's settings win when one is assigned, then
        /// replaces the bodies and the auto-related fields with resolved ones.
        /// </summary>
        private PhysicsDistanceJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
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

            var distance = definition.distance;
            // The distance is resolved after the anchors and is cached separately from them.
            ConfigureAutoDistance(bodyA, bodyB, ref distance, out var resolveAutoDistance);
            definition.distance = distance;
            definition.autoDistance = resolveAutoDistance;
            return definition;
        }

        /// <summary>
        /// Mirrors ConfigureAutoAnchors for the distance. Suppose that while playing, the first
        /// build on bodies A and B with autoDistance computes 2.5. It is captured, and the next
        /// build on A and B gets 2.5 with autoDistance cleared, so the joint keeps that length.
        /// </summary>
        private void ConfigureAutoDistance(PhysicsBody bodyA, PhysicsBody bodyB, ref float distance, out bool resolveAutoDistance)
        {
            // Edit mode: the build writes the computed distance back to the inline definition,
            // so there's nothing new to compute from the pose pair. Keep the distance and
            // preserve the flag.
            if (!Application.isPlaying)
            {
                // In edit mode the distance is left as given and only the requested flag is passed
                // through.
                resolveAutoDistance = activeDefinition.autoDistance;
                return;
            }

            if (m_HasResolvedDistance && m_ResolvedDistanceBodyA == bodyA && m_ResolvedDistanceBodyB == bodyB)
            {
                if (activeDefinition.autoDistance)
                {
                    distance = m_ResolvedDistance;
                }
                resolveAutoDistance = false;
                return;
            }
            // A new body pair or an empty cache lets the joint compute the distance afresh when
            // autoDistance is on.
            resolveAutoDistance = activeDefinition.autoDistance;
        }

        private void CaptureResolvedDistance(PhysicsBody bodyA, PhysicsBody bodyB, float resolvedDistance)
        {
            // Editor mode doesn't capture because Rebuild already writes auto-computed anchor and distance values back to the inspector fields.
            if (!Application.isPlaying)
            {
                // Like the anchor cache, it is filled only while playing.
                return;
            }

            m_ResolvedDistance = resolvedDistance;
            m_ResolvedDistanceBodyA = bodyA;
            m_ResolvedDistanceBodyB = bodyB;
            m_HasResolvedDistance = true;
        }

        /// <summary>
        /// A play-mode distance cache, valid only for the body pair stored with it and only once
        /// m_HasResolvedDistance is set.
        /// </summary>
        private PhysicsBody m_ResolvedDistanceBodyA;
        private PhysicsBody m_ResolvedDistanceBodyB;
        private float m_ResolvedDistance;
        private bool m_HasResolvedDistance;

        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var joint = PhysicsDistanceJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));
            // An invalid joint goes back unchanged, and the base Rebuild stops without a joint.
            if (!joint.isValid)
            {
                return joint;
            }

            // The decision uses the requested flags from activeDefinition, not the resolved ones.
            // So the values are captured again even after a cache hit, with the same numbers.
            if (activeDefinition.autoAnchorA || activeDefinition.autoAnchorB)
            {
                CaptureResolvedAnchors(bodyA, bodyB, joint.localAnchorA, joint.localAnchorB);
            }
            if (activeDefinition.autoDistance)
            {
                CaptureResolvedDistance(bodyA, bodyB, joint.distance);
            }

            if (!Application.isPlaying)
            {
                // Only the inline definition receives the computed distance in edit mode; an
                // assigned asset is left unchanged.
                if (activeDefinition.autoDistance && !hasDefinitionAsset)
                {
                    m_Definition.distance = joint.distance;
                }
            }

            return joint;
        }

        private protected override void ApplyDefinitionToJoint()
        {
            var joint = (PhysicsDistanceJoint)this.joint;
            // The definition is resolved against the joint's current bodies, so the anchor and
            // distance caches are checked for that pair.
            var definition = ResolveDefinition(joint.bodyA, joint.bodyB);
            // The flag is still set only in edit mode or when nothing is cached for this pair. The
            // joint's current distance is then kept, rather than the stored one, so the length
            // isn't reset.
            if (definition.autoDistance)
            {
                definition.distance = joint.distance;
            }
            joint.definition = definition;
        }
    }
}
