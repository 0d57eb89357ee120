/*
 * Makes a circle collision shape from an optional shared asset or, when no asset supplies one, the
 * inline circle. Shape creation, in-place updates of an existing shape and composer layering each
 * call the same private resolver, which transforms the active circle by the supplied matrix and
 * tests the result for validity. A missing asset or an invalid result means: no shape is created,
 * the existing shape keeps its circle, and no composer layer is added.
 */
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area whose shape is a <see cref="CircleGeometry">circle</see>.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Circle", 31)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaCircle : PhysicsAreaPrimitiveBase
    {
        /// <summary>
        /// Serialized inline circle, starting from the type's default. Runtime code reads it only
        /// through activeGeometry.
        /// </summary>
        [SerializeField]
        internal CircleGeometry m_Geometry = CircleGeometry.defaultGeometry;

        [SerializeField]
        private PhysicsCircleGeometry m_GeometryAsset;

        /// <summary>
        /// The circle geometry that defines this area's size and shape.
        /// </summary>
        public CircleGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="geometry">geometry</see>.
        /// </summary>
        public PhysicsCircleGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public CircleGeometry activeGeometry => PhysicsGeometry<CircleGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        /// <inheritdoc/>
        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;

        /// <inheritdoc/>
        protected internal override bool supportsGeometryEditing => true;

        /// <summary>
        /// Bails out on a missing asset rather than using m_Geometry. A broken asset reference
        /// therefore gives no circle at all, even when the inline circle is valid. On false the out
        /// value is default.
        /// </summary>
        private bool TryResolveGeometry(Matrix4x4 relative, bool applyScaleRadius, out CircleGeometry circleGeometry)
        {
            if (PhysicsAssetBase.IsMissing(m_GeometryAsset))
            {
                circleGeometry = default;
                return false;
            }
            circleGeometry = activeGeometry.Transform(relative, applyScaleRadius);
            // The transformed circle, not the source circle, decides success, so the matrix itself
            // can make resolution fail.
            return circleGeometry.isValid;
        }

        /// <inheritdoc/>
        protected override PhysicsShape BuildShape(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition)
        {
            // A failed resolution yields a default shape, and CreateShape is never reached.
            if (!TryResolveGeometry(relative, applyScaleRadius, out var geometry))
                return default;
            return body.CreateShape(geometry, shapeDefinition);
        }

        /// <inheritdoc/>
        protected override void ApplyGeometryToShape(PhysicsShape physicsShape, Matrix4x4 relative, bool applyScaleRadius)
        {
            // The shape is written only on success; otherwise its previous circle stays in place.
            if (TryResolveGeometry(relative, applyScaleRadius, out var geometry))
                physicsShape.circleGeometry = geometry;
        }

        /// <inheritdoc/>
        protected override void AddCompositeLayers(PhysicsComposer composer, Matrix4x4 areaToComposer, PhysicsTransform extraTransform,
            PhysicsArea.LayerSettings composite, int order)
        {
            // Passes the component's scaleRadius, as this override has no applyScaleRadius
            // parameter. The circle is transformed into composer space here, while extraTransform
            // goes to AddLayer unchanged.
            if (TryResolveGeometry(areaToComposer, scaleRadius, out var geometry))
                composer.AddLayer(geometry, extraTransform, composite.operation, order, composite.curveStride, composite.reverseWinding);
        }
    }
}
