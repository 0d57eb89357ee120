/*
 * Builds chain segments from a path taken from an optional asset or the inline value, with the
 * clockwise flag choosing the winding. GenerateShapes creates the segments in area space and emits
 * them with the relative matrix. ApplyGeometry first tries to rewrite the existing shapes in
 * place. That works only when the shape count equals the path's segment count; otherwise, or when
 * the path is invalid or no relative matrix is available, it falls back to Rebuild. The area feeds
 * no composer and ignores scale radius.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area defined by its path, producing segments.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Path", 35)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaPath : PhysicsArea
    {
        /// <summary>
        /// nameof keeps this string in step with m_Clockwise if the field is renamed.
        /// </summary>
        internal const string ClockwiseFieldName = nameof(m_Clockwise);

        [SerializeField]
        internal PathGeometry m_Geometry = PathGeometry.defaultGeometry;

        [SerializeField]
        private PhysicsPathGeometry m_GeometryAsset;

        /// <summary>
        /// Passed to both CreateSegments and UpdateSegments, so the building and in-place paths
        /// wind segments the same way.
        /// </summary>
        [SerializeField]
        private bool m_Clockwise;

        /// <summary>
        /// The path geometry that defines this area's shape.
        /// </summary>
        public PathGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="geometry">geometry</see>.
        /// </summary>
        public PhysicsPathGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public PathGeometry activeGeometry => PhysicsGeometry<PathGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        /// <summary>
        /// Whether the segments derived from the path's geometry are wound in a clockwise direction.
        /// </summary>
        public bool clockwise
        {
            get => m_Clockwise;
            set => m_Clockwise = value;
        }

        /// <inheritdoc/>
        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;

        /// <inheritdoc/>
        protected internal override bool usesScaleRadius => false;

        /// <inheritdoc/>
        protected internal override bool canContributeToComposer => false;

        /// <inheritdoc/>
        protected internal override bool producesSingleShape => false;

        /// <inheritdoc/>
        protected internal override bool supportsGeometryEditing => true;

        /// <inheritdoc/>
        protected override void GenerateShapes(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius,
            PhysicsShapeDefinition shapeDefinition, NativeList<PhysicsShape> shapes)
        {
            // No IsMissing check is made here; geometry comes straight from activeGeometry.
            var geometry = activeGeometry.CreateSegments(m_Clockwise, Allocator.Temp);
            // Returns before Dispose when no array was created, so Dispose only ever runs on a
            // created array.
            if (!geometry.IsCreated)
                return;
            PhysicsComposerOutput.EmitSegments(geometry, body, relative, shapeDefinition, shapes);
            geometry.Dispose();
        }

        /// <inheritdoc/>
        public override void ApplyGeometry()
        {
            // Raised before either branch, so the change is signalled on both the rebuild path and
            // the in-place path.
            RaiseContributionChanged();
            var pathGeometry = activeGeometry;
            // In place geometry update requires the segment count
            // to match the shape count.
            if (!hasShapes || !pathGeometry.isValid || pathGeometry.segmentCount != shapeCount
                || !TryGetRelativeMatrix(out var relative))
            {
                // Rebuild covers every case the in-place path cannot handle: no shapes yet, an
                // invalid path, a changed segment count, or no relative matrix. For example,
                // adding a point to a path that has 3 shapes gives a segment count different from
                // 3, which forces a rebuild.
                Rebuild();
                return;
            }
            // Generates segments in the area's own space, then transforms them
            // into the body's space in place.
            var buffer = new NativeArray<ChainSegmentGeometry>(pathGeometry.segmentCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
            // Buffer length is segmentCount, which was just checked equal to shapeCount, so there
            // is exactly one segment per existing shape.
            pathGeometry.UpdateSegments(buffer, m_Clockwise);
            // The product relative * transformation.matrix applies the area's transformation first
            // and the relative matrix second, carrying area-space segments into body space.
            ChainSegmentGeometry.Transform(buffer.AsSpan(), relative * transformation.matrix);
            // Pairs shapes and segments index by index, so shape i receives buffer element i.
            PhysicsShape.SetBatchGeometry(shapeSpan, buffer.AsReadOnlySpan());
            buffer.Dispose();
        }
    }
}
