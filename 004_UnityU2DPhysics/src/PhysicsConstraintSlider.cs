/*
 * Wraps a two-body slider joint whose settings come from a shared asset when one is assigned, or
 * else from the inline m_Definition. Reads go through activeDefinition and writes through
 * editTarget. ResolveDefinition runs on a copy: it first lets ConfigureAutoAnchors settle the
 * anchors, then passes those same anchors to ConfigureAutoAxis. After a valid build, automatic
 * anchors or axis send the joint's anchors to CaptureResolvedAnchors. Outside play mode, with
 * automatic axis and no asset, the rotations of both created anchors are also copied into
 * m_Definition.
 */
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Component that manages a <see cref="PhysicsSliderJoint"/> between two <see cref="PhysicsBody"/>s.<br/>
    /// A slider allows two <see cref="PhysicsBody"/>s to slide along a shared unit vector.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Constraint Slider", 45)]
    [PhysicsCustomProperties]
    public sealed class PhysicsConstraintSlider : PhysicsConstraint
    {
        /// <summary>
        /// Used only while m_DefinitionAsset is null; the edit-mode rotation copy in BuildJoint
        /// writes here, never to an asset.
        /// </summary>
        [SerializeField] internal PhysicsSliderJointDefinition m_Definition = PhysicsSliderJointDefinition.defaultDefinition;
        [SerializeField] private PhysicsConstraintSliderDefinition m_DefinitionAsset;

        /// <summary>
        /// Returns the underlying <see cref="PhysicsSliderJoint"/>.
        /// </summary>
        /// <returns>The <see cref="PhysicsSliderJoint"/>.</returns>
        public PhysicsSliderJoint GetJoint()
        {
            // Returns the default value without casting when there is no joint.
            if (!hasJoint) return default;
            return (PhysicsSliderJoint)joint;
        }

        /// <summary>
        /// The slider joint creation definition (inline mode).
        /// </summary>
        public PhysicsSliderJointDefinition definition
        {
            get => m_Definition;
            set => m_Definition = value;
        }

        /// <summary>
        /// Optional shared definition asset. When assigned all instances of this component will be driven by the same definition.
        /// </summary>
        public PhysicsConstraintSliderDefinition definitionAsset {
            get => m_DefinitionAsset;
            set => m_DefinitionAsset = value;
        }

        /// <summary>
        /// Resolved slider definition — returns <see cref="definitionAsset"/> contents if an asset is assigned;
        /// otherwise the inline <see cref="definition"/>.
        /// </summary>
        public PhysicsSliderJointDefinition activeDefinition
        {
            get => m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;
        }

        /// <summary>
        /// A reference to whichever stored definition is active, so setters edit it in place,
        /// including a shared asset.
        /// </summary>
        private ref PhysicsSliderJointDefinition editTarget =>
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
        /// Like the anchor flags, read from the stored definition rather than from the resolved
        /// copy.
        /// </summary>
        internal override bool autoAxis => activeDefinition.autoAxis;

        /// <summary>
        /// Translation limits are read from the active source and written through editTarget.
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
        /// Works on a copy, so the bodies and computed anchors stay out of the stored definition.
        /// </summary>
        private PhysicsSliderJointDefinition ResolveDefinition(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var resolved = activeDefinition;
            resolved.bodyA = bodyA;
            resolved.bodyB = bodyB;
            var anchorA = resolved.localAnchorA;
            var anchorB = resolved.localAnchorB;
            // Must run before ConfigureAutoAxis, which receives the anchors as already adjusted
            // here.
            ConfigureAutoAnchors(bodyA, bodyB, ref anchorA, ref anchorB, out var autoA, out var autoB);
            // Passes true here, where the wheel passes false. Both anchors can be changed, and the
            // resulting axis flag goes into the copy.
            ConfigureAutoAxis(bodyA, bodyB, true, ref anchorA, ref anchorB, out var autoAxis);
            resolved.localAnchorA = anchorA;
            resolved.localAnchorB = anchorB;
            resolved.autoAnchorA = autoA;
            resolved.autoAnchorB = autoB;
            resolved.autoAxis = autoAxis;
            return resolved;
        }

        private protected override PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB)
        {
            var created = PhysicsSliderJoint.Create(bodyA.world, ResolveDefinition(bodyA, bodyB));
            // An invalid joint returns at once, skipping both the capture and the edit-mode copy.
            if (!created.isValid)
                return created;
            // The axis flag also triggers the capture, because the axis step can change the
            // anchors.
            if (activeDefinition.autoAnchorA || activeDefinition.autoAnchorB || activeDefinition.autoAxis)
                CaptureResolvedAnchors(bodyA, bodyB, created.localAnchorA, created.localAnchorB);

            // Runs only while not playing, so play-mode builds leave m_Definition untouched.
            if (!Application.isPlaying)
            {
                // Skipped when an asset drives the settings, so shared asset data is not rewritten
                // here.
                if (activeDefinition.autoAxis && !hasDefinitionAsset)
                {
                    // Only the rotation part of each stored anchor is replaced; stored positions
                    // stay as authored. For example, anchor A at position (2, 0) keeps (2, 0) and
                    // takes whatever rotation the created joint reports.
                    var anchorA = m_Definition.localAnchorA;
                    var anchorB = m_Definition.localAnchorB;
                    anchorA.rotation = created.localAnchorA.rotation;
                    anchorB.rotation = created.localAnchorB.rotation;
                    m_Definition.localAnchorA = anchorA;
                    m_Definition.localAnchorB = anchorB;
                }
            }
            return created;
        }

        private protected override void ApplyDefinitionToJoint()
        {
            var slider = (PhysicsSliderJoint)joint;
            slider.definition = ResolveDefinition(slider.bodyA, slider.bodyB);
        }
    }
}
