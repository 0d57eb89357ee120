/*
 * Lets one component stand for any of five primitive kinds, keeping an inline value and an
 * optional asset for each kind side by side. shapeType selects the active pair; the asset lookup,
 * composer eligibility, shape building, in-place updates and composer layering all switch on it,
 * while the other kinds' data is kept but ignored. Each kind has its own resolver, which fails
 * when that kind's asset is missing or its transformed geometry is invalid. The segment and
 * chain-segment resolvers take no scale-radius flag, and only circle, capsule and polygon can feed
 * a composer.
 */
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area whose shape is a single primitive - a <see cref="PhysicsShape.ShapeType">circle, capsule, polygon, segment, or chain-segment</see>.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Primitive", 30)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaPrimitive : PhysicsAreaPrimitiveBase
    {
        /// <summary>
        /// Drives every switch in this class. A value outside the five handled kinds makes
        /// geometryAssetBase null and canContributeToComposer false. It also makes BuildShape
        /// return a default shape and makes both update methods do nothing.
        /// </summary>
        [SerializeField]
        internal PhysicsShape.ShapeType m_ShapeType;

        /// <summary>
        /// Inline geometries for all kinds are serialized at once, so switching shapeType away and
        /// back finds the earlier values still there.
        /// </summary>
        [SerializeField]
        internal CircleGeometry m_CircleGeometry = CircleGeometry.defaultGeometry;

        [SerializeField]
        internal CapsuleGeometry m_CapsuleGeometry = CapsuleGeometry.defaultGeometry;

        [SerializeField]
        internal PolygonGeometry m_PolygonGeometry = PolygonGeometry.defaultGeometry;

        [SerializeField]
        internal SegmentGeometry m_SegmentGeometry = SegmentGeometry.defaultGeometry;

        [SerializeField]
        internal ChainSegmentGeometry m_ChainSegmentGeometry = ChainSegmentGeometry.defaultGeometry;

        /// <summary>
        /// One asset slot per kind. Only the slot matching shapeType is read by the resolvers or
        /// reported through geometryAssetBase.
        /// </summary>
        [SerializeField]
        internal PhysicsCircleGeometry m_CircleAsset;

        [SerializeField]
        internal PhysicsCapsuleGeometry m_CapsuleAsset;

        [SerializeField]
        internal PhysicsPolygonGeometry m_PolygonAsset;

        [SerializeField]
        internal PhysicsSegmentGeometry m_SegmentAsset;

        [SerializeField]
        internal PhysicsChainSegmentGeometry m_ChainSegmentAsset;

        /// <summary>
        /// The kind of primitive this area represents. Only circle, capsule, polygon, segment, and chain-segment are supported.
        /// </summary>
        /// <remarks>Selecting an unsupported type leaves the area with no shape.</remarks>
        public PhysicsShape.ShapeType shapeType
        {
            get => m_ShapeType;
            // The setter only stores the value. The switches below read it on each call, so the
            // next build or update uses the new kind.
            set => m_ShapeType = value;
        }

        #region Circle
        /// <summary>
        /// The circle geometry, used when <see cref="shapeType">shapeType</see> is <see cref="PhysicsShape.ShapeType.Circle">ShapeType.Circle</see>.
        /// </summary>
        public CircleGeometry circleGeometry
        {
            get => m_CircleGeometry;
            set => m_CircleGeometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="circleGeometry">circle geometry</see>.
        /// </summary>
        public PhysicsCircleGeometry circleGeometryAsset
        {
            // When an assigned circle asset is not missing, activeCircleGeometry prefers it over
            // m_CircleGeometry. The inline value stays stored either way.
            get => m_CircleAsset;
            set => m_CircleAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public CircleGeometry activeCircleGeometry => PhysicsGeometry<CircleGeometry>.Resolve(m_CircleAsset, m_CircleGeometry);
        #endregion

        #region Capsule
        /// <summary>
        /// The capsule geometry, used when <see cref="shapeType">shapeType</see> is <see cref="PhysicsShape.ShapeType.Capsule">ShapeType.Capsule</see>.
        /// </summary>
        public CapsuleGeometry capsuleGeometry
        {
            get => m_CapsuleGeometry;
            set => m_CapsuleGeometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="capsuleGeometry">capsule geometry</see>.
        /// </summary>
        public PhysicsCapsuleGeometry capsuleGeometryAsset
        {
            // A missing capsule asset is not skipped in favour of m_CapsuleGeometry;
            // TryResolveCapsule fails instead.
            get => m_CapsuleAsset;
            set => m_CapsuleAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public CapsuleGeometry activeCapsuleGeometry => PhysicsGeometry<CapsuleGeometry>.Resolve(m_CapsuleAsset, m_CapsuleGeometry);
        #endregion

        #region Polygon
        /// <summary>
        /// The polygon geometry, used when <see cref="shapeType">shapeType</see> is <see cref="PhysicsShape.ShapeType.Polygon">ShapeType.Polygon</see>.
        /// </summary>
        public PolygonGeometry polygonGeometry
        {
            get => m_PolygonGeometry;
            set => m_PolygonGeometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="polygonGeometry">polygon geometry</see>.
        /// </summary>
        public PhysicsPolygonGeometry polygonGeometryAsset
        {
            get => m_PolygonAsset;
            set => m_PolygonAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public PolygonGeometry activePolygonGeometry => PhysicsGeometry<PolygonGeometry>.Resolve(m_PolygonAsset, m_PolygonGeometry);
        #endregion

        #region Segment
        /// <summary>
        /// The segment geometry, used when <see cref="shapeType">shapeType</see> is <see cref="PhysicsShape.ShapeType.Segment">ShapeType.Segment</see>.
        /// </summary>
        public SegmentGeometry segmentGeometry
        {
            get => m_SegmentGeometry;
            set => m_SegmentGeometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="segmentGeometry">segment geometry</see>.
        /// </summary>
        public PhysicsSegmentGeometry segmentGeometryAsset
        {
            get => m_SegmentAsset;
            set => m_SegmentAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public SegmentGeometry activeSegmentGeometry => PhysicsGeometry<SegmentGeometry>.Resolve(m_SegmentAsset, m_SegmentGeometry);
        #endregion

        #region ChainSegment
        /// <summary>
        /// The chain-segment geometry, used when <see cref="shapeType">shapeType</see> is <see cref="PhysicsShape.ShapeType.ChainSegment">ShapeType.ChainSegment</see>.
        /// </summary>
        public ChainSegmentGeometry chainSegmentGeometry
        {
            get => m_ChainSegmentGeometry;
            set => m_ChainSegmentGeometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="chainSegmentGeometry">chain-segment geometry</see>.
        /// </summary>
        public PhysicsChainSegmentGeometry chainSegmentGeometryAsset
        {
            get => m_ChainSegmentAsset;
            set => m_ChainSegmentAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public ChainSegmentGeometry activeChainSegmentGeometry => PhysicsGeometry<ChainSegmentGeometry>.Resolve(m_ChainSegmentAsset, m_ChainSegmentGeometry);
        #endregion

        /// <inheritdoc/>
        protected internal override PhysicsAssetBase geometryAssetBase => shapeType switch
        {
            PhysicsShape.ShapeType.Circle => m_CircleAsset,
            PhysicsShape.ShapeType.Capsule => m_CapsuleAsset,
            PhysicsShape.ShapeType.Polygon => m_PolygonAsset,
            PhysicsShape.ShapeType.Segment => m_SegmentAsset,
            PhysicsShape.ShapeType.ChainSegment => m_ChainSegmentAsset,
            _ => null
        };

        /// <inheritdoc/>
        protected internal override bool supportsGeometryEditing => true;

        /// <inheritdoc/>
        protected internal override bool canContributeToComposer => shapeType switch
        {
            PhysicsShape.ShapeType.Circle or PhysicsShape.ShapeType.Capsule or PhysicsShape.ShapeType.Polygon => true,
            _ => false
        };

        /// <summary>
        /// Each resolver follows the same two steps. First, a missing asset of its kind gives
        /// false, with no fallback to the inline field. Second, the active geometry is transformed
        /// and its validity becomes the result. On false the out value is default and callers skip
        /// it.
        /// </summary>
        private bool TryResolveCircle(Matrix4x4 relative, bool applyScaleRadius, out CircleGeometry geometry)
        {
            if (PhysicsAssetBase.IsMissing(m_CircleAsset))
            {
                geometry = default;
                return false;
            }
            // applyScaleRadius is passed through to Transform unchanged. Composer calls supply
            // scaleRadius here, while shape building and updates supply the caller's flag.
            geometry = activeCircleGeometry.Transform(relative, applyScaleRadius);
            return geometry.isValid;
        }

        /// <summary>
        /// Example: with shapeType Capsule, a missing m_CapsuleAsset and a valid m_CapsuleGeometry,
        /// this returns false, so BuildShape returns a default shape and ApplyGeometryToShape
        /// leaves the shape alone.
        /// </summary>
        private bool TryResolveCapsule(Matrix4x4 relative, bool applyScaleRadius, out CapsuleGeometry geometry)
        {
            if (PhysicsAssetBase.IsMissing(m_CapsuleAsset))
            {
                geometry = default;
                return false;
            }
            geometry = activeCapsuleGeometry.Transform(relative, applyScaleRadius);
            return geometry.isValid;
        }

        /// <summary>
        /// Polygon resolution uses only m_PolygonAsset and m_PolygonGeometry; assets of the other
        /// kinds do not affect it even when they are assigned.
        /// </summary>
        private bool TryResolvePolygon(Matrix4x4 relative, bool applyScaleRadius, out PolygonGeometry geometry)
        {
            if (PhysicsAssetBase.IsMissing(m_PolygonAsset))
            {
                geometry = default;
                return false;
            }
            geometry = activePolygonGeometry.Transform(relative, applyScaleRadius);
            return geometry.isValid;
        }

        /// <summary>
        /// Segments are transformed by the matrix alone. This resolver has no scale-radius
        /// parameter, so applyScaleRadius never reaches segment geometry.
        /// </summary>
        private bool TryResolveSegment(Matrix4x4 relative, out SegmentGeometry geometry)
        {
            if (PhysicsAssetBase.IsMissing(m_SegmentAsset))
            {
                geometry = default;
                return false;
            }
            geometry = activeSegmentGeometry.Transform(relative);
            return geometry.isValid;
        }

        /// <summary>
        /// Like the segment resolver, it takes only the matrix. Validity of the transformed chain
        /// segment decides the result.
        /// </summary>
        private bool TryResolveChainSegment(Matrix4x4 relative, out ChainSegmentGeometry geometry)
        {
            if (PhysicsAssetBase.IsMissing(m_ChainSegmentAsset))
            {
                geometry = default;
                return false;
            }
            geometry = activeChainSegmentGeometry.Transform(relative);
            return geometry.isValid;
        }

        /// <inheritdoc/>
        protected override PhysicsShape BuildShape(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition)
        {
            // Each case resolves only its own kind and returns directly. A failed case returns a
            // default shape instead of trying another kind.
            switch (shapeType)
            {
                case PhysicsShape.ShapeType.Circle:
                    if (!TryResolveCircle(relative, applyScaleRadius, out var circle))
                        return default;
                    return body.CreateShape(circle, shapeDefinition);
                case PhysicsShape.ShapeType.Capsule:
                    if (!TryResolveCapsule(relative, applyScaleRadius, out var capsule))
                        return default;
                    return body.CreateShape(capsule, shapeDefinition);
                case PhysicsShape.ShapeType.Polygon:
                    if (!TryResolvePolygon(relative, applyScaleRadius, out var polygon))
                        return default;
                    return body.CreateShape(polygon, shapeDefinition);
                // applyScaleRadius is dropped for this kind, since TryResolveSegment does not
                // accept it.
                case PhysicsShape.ShapeType.Segment:
                    if (!TryResolveSegment(relative, out var segment))
                        return default;
                    return body.CreateShape(segment, shapeDefinition);
                case PhysicsShape.ShapeType.ChainSegment:
                    if (!TryResolveChainSegment(relative, out var chainSegment))
                        return default;
                    return body.CreateShape(chainSegment, shapeDefinition);
                // Every type other than the five handled kinds lands here, leaving the area
                // without a shape.
                default:
                    return default;
            }
        }

        /// <inheritdoc/>
        protected override void ApplyGeometryToShape(PhysicsShape physicsShape, Matrix4x4 relative, bool applyScaleRadius)
        {
            // Writes through the shape property of the current kind only. With an unhandled type,
            // or when resolution fails, the shape is left untouched.
            switch (shapeType)
            {
                case PhysicsShape.ShapeType.Circle:
                    if (TryResolveCircle(relative, applyScaleRadius, out var circle))
                        physicsShape.circleGeometry = circle;
                    break;
                case PhysicsShape.ShapeType.Capsule:
                    if (TryResolveCapsule(relative, applyScaleRadius, out var capsule))
                        physicsShape.capsuleGeometry = capsule;
                    break;
                case PhysicsShape.ShapeType.Polygon:
                    if (TryResolvePolygon(relative, applyScaleRadius, out var polygon))
                        physicsShape.polygonGeometry = polygon;
                    break;
                // Segments and chain segments are updated from the matrix alone, just as they are
                // built.
                case PhysicsShape.ShapeType.Segment:
                    if (TryResolveSegment(relative, out var segment))
                        physicsShape.segmentGeometry = segment;
                    break;
                case PhysicsShape.ShapeType.ChainSegment:
                    if (TryResolveChainSegment(relative, out var chainSegment))
                        physicsShape.chainSegmentGeometry = chainSegment;
                    break;
            }
        }

        /// <inheritdoc/>
        protected override void AddCompositeLayers(PhysicsComposer composer, Matrix4x4 areaToComposer, PhysicsTransform extraTransform,
            PhysicsArea.LayerSettings composite, int order)
        {
            // Handles only the three kinds that canContributeToComposer accepts. Segment,
            // chain-segment and any other type add no layer, so the two switches must change
            // together.
            switch (shapeType)
            {
                case PhysicsShape.ShapeType.Circle:
                    // Passes the component's scaleRadius because this override has no
                    // applyScaleRadius parameter. The geometry is transformed into composer space
                    // here, and extraTransform is forwarded to AddLayer.
                    if (TryResolveCircle(areaToComposer, scaleRadius, out var circle))
                        composer.AddLayer(circle, extraTransform, composite.operation, order, composite.curveStride, composite.reverseWinding);
                    break;
                case PhysicsShape.ShapeType.Capsule:
                    if (TryResolveCapsule(areaToComposer, scaleRadius, out var capsule))
                        composer.AddLayer(capsule, extraTransform, composite.operation, order, composite.curveStride, composite.reverseWinding);
                    break;
                case PhysicsShape.ShapeType.Polygon:
                    if (TryResolvePolygon(areaToComposer, scaleRadius, out var polygon))
                        composer.AddLayer(polygon, extraTransform, composite.operation, order, composite.curveStride, composite.reverseWinding);
                    break;
            }
        }
    }
}
