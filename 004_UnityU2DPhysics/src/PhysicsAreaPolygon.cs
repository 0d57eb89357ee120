/*
 * Makes a convex polygon collision shape from an optional shared asset or the inline polygon. One
 * private resolver transforms the active polygon by a matrix and validates it, and shape creation,
 * in-place shape updates and composer layering all depend on it. Whenever resolution fails, none
 * of them changes anything: no shape, no overwrite, no layer.
 */
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area whose shape is a convex <see cref="PolygonGeometry">polygon</see>.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Polygon", 33)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaPolygon : PhysicsAreaPrimitiveBase
    {
        /// <summary>
        /// Serialized inline polygon, starting from the type's default. It is read at runtime only
        /// through activeGeometry.
        /// </summary>
        [SerializeField]
        internal PolygonGeometry m_Geometry = PolygonGeometry.defaultGeometry;

        [SerializeField]
        private PhysicsPolygonGeometry m_GeometryAsset;

        /// <summary>
        /// The polygon geometry that defines this area's size and shape.
        /// </summary>
        public PolygonGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="geometry">geometry</see>.
        /// </summary>
        public PhysicsPolygonGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public PolygonGeometry activeGeometry => PhysicsGeometry<PolygonGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        /// <inheritdoc/>
        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;

        /// <inheritdoc/>
        protected internal override bool supportsGeometryEditing => true;

        /// <summary>
        /// A missing asset ends resolution with false rather than falling back to m_Geometry, so a
        /// lost asset reference produces no polygon even when an inline polygon exists. On false
        /// the out value is default.
        /// </summary>
        private bool TryResolveGeometry(Matrix4x4 relative, bool applyScaleRadius, out PolygonGeometry polygonGeometry)
        {
            if (PhysicsAssetBase.IsMissing(m_GeometryAsset))
            {
                polygonGeometry = default;
                return false;
            }
            polygonGeometry = activeGeometry.Transform(relative, applyScaleRadius);
            // The transformed polygon is what gets validated, so a matrix can turn a valid source
            // polygon into a rejected one.
            return polygonGeometry.isValid;
        }

        /// <inheritdoc/>
        protected override PhysicsShape BuildShape(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition)
        {
            // On failure a default shape is returned without calling CreateShape.
            if (!TryResolveGeometry(relative, applyScaleRadius, out var geometry))
                return default;
            return body.CreateShape(geometry, shapeDefinition);
        }

        /// <inheritdoc/>
        protected override void ApplyGeometryToShape(PhysicsShape physicsShape, Matrix4x4 relative, bool applyScaleRadius)
        {
            // Only a successful resolution overwrites the shape's polygon; on failure the shape is
            // unchanged.
            if (TryResolveGeometry(relative, applyScaleRadius, out var geometry))
                physicsShape.polygonGeometry = geometry;
        }

        /// <inheritdoc/>
        protected override void AddCompositeLayers(PhysicsComposer composer, Matrix4x4 areaToComposer, PhysicsTransform extraTransform,
            PhysicsArea.LayerSettings composite, int order)
        {
            // Uses the area's scaleRadius since no applyScaleRadius is passed to this override.
            // The polygon is moved into composer space here, and extraTransform is left for the
            // composer to apply.
            if (TryResolveGeometry(areaToComposer, scaleRadius, out var geometry))
                composer.AddLayer(geometry, extraTransform, composite.operation, order, composite.curveStride, composite.reverseWinding);
        }
    }
}
