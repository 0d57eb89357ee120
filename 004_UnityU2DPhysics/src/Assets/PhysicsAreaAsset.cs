/*
 * Defines the creatable physics assets under the 2D Physics (Core) Area menu: one asset holding a
 * shape definition and eight geometry assets, each wrapping one geometry type and supplying that
 * type's default as its initial value. Capsule, chain segment, circle, polygon and segment assets
 * produce a PhysicsShape.ShapeProxy when their value is valid; composite, contour group and path
 * assets never do. Capsule, circle and polygon are the only ones here that override isComposable
 * to return true.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    /// <summary>
    /// Stores a PhysicsShapeDefinition, starting from PhysicsShapeDefinition.defaultDefinition.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Area Definition", fileName = nameof(PhysicsAreaDefinition), order = 8)]
    public sealed class PhysicsAreaDefinition : PhysicsAssetBase<PhysicsShapeDefinition>
    {
        private protected override PhysicsShapeDefinition defaultValue => PhysicsShapeDefinition.defaultDefinition;
    }

    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Capsule Geometry", fileName = nameof(PhysicsCapsuleGeometry), order = 41)]
    public sealed class PhysicsCapsuleGeometry : PhysicsGeometry<CapsuleGeometry>
    {
        private protected override CapsuleGeometry defaultValue => CapsuleGeometry.defaultGeometry;
        /// <summary>
        /// Marks capsules as composable; chain segment, segment, composite, contour group and path
        /// keep the base class value.
        /// </summary>
        internal override bool isComposable => true;

        /// <summary>
        /// An invalid value yields a default proxy and false, so callers can skip the asset instead
        /// of building a shape from bad geometry.
        /// </summary>
        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            if (value.isValid)
            {
                proxy = new PhysicsShape.ShapeProxy(value);
                return true;
            }

            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Wraps a single chain segment; a valid one is turned into a proxy the same way as the
    /// capsule.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Chain Segment Geometry", fileName = nameof(PhysicsChainSegmentGeometry), order = 44)]
    public sealed class PhysicsChainSegmentGeometry : PhysicsGeometry<ChainSegmentGeometry>
    {
        private protected override ChainSegmentGeometry defaultValue => ChainSegmentGeometry.defaultGeometry;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            if (value.isValid)
            {
                proxy = new PhysicsShape.ShapeProxy(value);
                return true;
            }

            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Circle asset; composable and proxy-producing like the capsule.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Circle Geometry", fileName = nameof(PhysicsCircleGeometry), order = 40)]
    public sealed class PhysicsCircleGeometry : PhysicsGeometry<CircleGeometry>
    {
        private protected override CircleGeometry defaultValue => CircleGeometry.defaultGeometry;
        internal override bool isComposable => true;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            if (value.isValid)
            {
                proxy = new PhysicsShape.ShapeProxy(value);
                return true;
            }

            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Holds a PhysicsAreaComposite.CompositeGeometry but reports no proxy whatever its value, so
    /// callers always get false.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Composite Geometry", fileName = nameof(PhysicsCompositeGeometry), order = 46)]
    public sealed class PhysicsCompositeGeometry : PhysicsGeometry<PhysicsAreaComposite.CompositeGeometry>
    {
        private protected override PhysicsAreaComposite.CompositeGeometry defaultValue => PhysicsAreaComposite.CompositeGeometry.defaultGeometry;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Contour groups never yield a proxy; this asset shares menu order 45 with the path asset.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Contour Group Geometry", fileName = nameof(PhysicsContourGroupGeometry), order = 45)]
    public sealed class PhysicsContourGroupGeometry : PhysicsGeometry<ContourGroupGeometry>
    {
        private protected override ContourGroupGeometry defaultValue => ContourGroupGeometry.defaultGeometry;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Path geometry likewise never yields a proxy, whether or not its value is valid.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Path Geometry", fileName = nameof(PhysicsPathGeometry), order = 45)]
    public sealed class PhysicsPathGeometry : PhysicsGeometry<PathGeometry>
    {
        private protected override PathGeometry defaultValue => PathGeometry.defaultGeometry;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Polygon asset; composable, and a proxy is produced only for a valid polygon.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Polygon Geometry", fileName = nameof(PhysicsPolygonGeometry), order = 42)]
    public sealed class PhysicsPolygonGeometry : PhysicsGeometry<PolygonGeometry>
    {
        private protected override PolygonGeometry defaultValue => PolygonGeometry.defaultGeometry;
        internal override bool isComposable => true;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            if (value.isValid)
            {
                proxy = new PhysicsShape.ShapeProxy(value);
                return true;
            }

            proxy = default;
            return false;
        }
    }

    /// <summary>
    /// Segment asset; produces a proxy when valid but is not marked composable.
    /// </summary>
    [CreateAssetMenu(menuName = "2D/Physics (Core)/Area/Segment Geometry", fileName = nameof(PhysicsSegmentGeometry), order = 43)]
    public sealed class PhysicsSegmentGeometry : PhysicsGeometry<SegmentGeometry>
    {
        private protected override SegmentGeometry defaultValue => SegmentGeometry.defaultGeometry;

        internal override bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy)
        {
            if (value.isValid)
            {
                proxy = new PhysicsShape.ShapeProxy(value);
                return true;
            }

            proxy = default;
            return false;
        }
    }
}
