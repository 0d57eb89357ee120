/*
 * Supplies one segment shape, taken from the geometry asset when one is assigned or from the
 * inline serialized segment otherwise, to the primitive base for building or refreshing.
 * BuildShape and ApplyGeometryToShape both go through TryResolveGeometry. That method picks the
 * active segment, transforms it by the relative matrix and reports whether the result is valid.
 * When resolution fails, BuildShape returns an invalid shape, so nothing is added, and
 * ApplyGeometryToShape leaves the existing shape unchanged.
 */
using UnityEngine;
using Unity.U2D.Physics.Assets;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Defines a physics area from one inline <see cref="SegmentGeometry"/> or from a
    /// <see cref="PhysicsSegmentGeometry"/> geometry asset.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Segment", 34)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaSegment : PhysicsAreaPrimitiveBase
    {
        [SerializeField]
        internal SegmentGeometry m_Geometry = SegmentGeometry.defaultGeometry;
        [SerializeField]
        private PhysicsSegmentGeometry m_GeometryAsset;

        /// <summary>
        /// Serialized segment, used only when <see cref="geometryAsset"/> is absent.
        /// </summary>
        public SegmentGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// Optional geometry asset as a typed reference. Its geometry replaces
        /// <see cref="geometry"/> while the asset is assigned.
        /// </summary>
        public PhysicsSegmentGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// Geometry currently contributed to physics.
        /// </summary>
        public SegmentGeometry activeGeometry => PhysicsGeometry<SegmentGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;
        /// <summary>
        /// TryResolveGeometry never reads applyScaleRadius, so segments take no part in
        /// scale-radius handling.
        /// </summary>
        protected internal override bool usesScaleRadius => false;
        protected internal override bool canContributeToComposer => false;
        protected internal override bool supportsGeometryEditing => true;

        bool TryResolveGeometry(Matrix4x4 relative, out SegmentGeometry segmentGeometry)
        {
            // When PhysicsAssetBase.IsMissing reports the asset reference as missing, resolution
            // fails outright instead of falling back to the inline segment.
            if (PhysicsAssetBase.IsMissing(m_GeometryAsset))
            {
                segmentGeometry = default;
                return false;
            }

            // Validity is checked after the transform, so the result describes the segment as it
            // will actually be placed.
            segmentGeometry = activeGeometry.Transform(relative);
            return segmentGeometry.isValid;
        }

        protected override PhysicsShape BuildShape(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition)
        {
            if (!TryResolveGeometry(relative, out var segmentGeometry))
                return default;

            return body.CreateShape(segmentGeometry, shapeDefinition);
        }

        protected override void ApplyGeometryToShape(PhysicsShape physicsShape, Matrix4x4 relative, bool applyScaleRadius)
        {
            // On failure the shape keeps its previous segment rather than being removed or
            // cleared.
            if (TryResolveGeometry(relative, out var segmentGeometry))
                physicsShape.segmentGeometry = segmentGeometry;
        }
    }
}
