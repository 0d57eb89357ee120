/*
 * Supplies a contour group to the shared contour machinery, taking it from an optional asset with
 * the inline group as fallback. Decomposition into polygons or segments, composer layering and
 * rejected-shape counting all live in the base class. The base class calls ResolveContourGroup
 * whenever it needs contours, so a change to either field shows up on the next generation.
 */
using Unity.Collections;
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area defined by one or more closed contours. Can produce polygons, segments, or feed into a composer layer.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Contour", 35)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaContour : PhysicsAreaContourBase
    {
        /// <summary>
        /// Inline contour group. Unlike the primitive areas, this class makes no IsMissing check of
        /// its own; null and invalid groups are filtered by the base class before decomposition.
        /// </summary>
        [SerializeField]
        internal ContourGroupGeometry m_Geometry = ContourGroupGeometry.defaultGeometry;

        [SerializeField]
        private PhysicsContourGroupGeometry m_GeometryAsset;

        /// <summary>
        /// The contour group defining this area's shape.
        /// </summary>
        public ContourGroupGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="geometry">geometry</see>.
        /// </summary>
        public PhysicsContourGroupGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public ContourGroupGeometry activeGeometry => PhysicsGeometry<ContourGroupGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        /// <inheritdoc/>
        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;

        /// <inheritdoc/>
        protected internal override bool supportsGeometryEditing => true;

        /// <inheritdoc/>
        protected override ContourGroupGeometry ResolveContourGroup() => activeGeometry;
    }
}
