// Stand-in for the engine's 2D physics API: the shape geometry values (circle, capsule, segment,
// chain segment, convex polygon and chain), their validity, their matrix transforms and the
// builders the part calls. A matrix moves points by its x and y rows; a radius grows by the
// larger of the matrix's two in-plane axis lengths.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.LowLevelPhysics2D
{
    public partial struct CircleGeometry
    {
        public Vector2 center;
        public float radius;

        public static CircleGeometry defaultGeometry => new CircleGeometry { radius = 0.5f };
        public bool isValid => GeometryMath.IsFinite(center) && float.IsFinite(radius) && radius > 0f;

        public CircleGeometry Transform(Matrix4x4 transform, bool scaleRadius) => new CircleGeometry
        {
            center = GeometryMath.Point(transform, center),
            radius = scaleRadius ? radius * GeometryMath.RadiusScale(transform) : radius,
        };
    }

    public partial struct CapsuleGeometry
    {
        public Vector2 center1, center2;
        public float radius;

        public static CapsuleGeometry defaultGeometry => new CapsuleGeometry { center1 = new Vector2(0f, -0.5f), center2 = new Vector2(0f, 0.5f), radius = 0.5f };
        public bool isValid => GeometryMath.IsFinite(center1) && GeometryMath.IsFinite(center2) && float.IsFinite(radius) && radius > 0f
            && (center2 - center1).sqrMagnitude > PhysicsWorld.minEdgeLength * PhysicsWorld.minEdgeLength;

        public CapsuleGeometry Transform(Matrix4x4 transform, bool scaleRadius) => new CapsuleGeometry
        {
            center1 = GeometryMath.Point(transform, center1),
            center2 = GeometryMath.Point(transform, center2),
            radius = scaleRadius ? radius * GeometryMath.RadiusScale(transform) : radius,
        };
    }

    public partial struct SegmentGeometry
    {
        public Vector2 point1, point2;

        public static SegmentGeometry defaultGeometry => Create(new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f));
        public static SegmentGeometry Create(Vector2 point1, Vector2 point2) => new SegmentGeometry { point1 = point1, point2 = point2 };
        public bool isValid => GeometryMath.IsFinite(point1) && GeometryMath.IsFinite(point2)
            && (point2 - point1).sqrMagnitude > PhysicsWorld.minEdgeLength * PhysicsWorld.minEdgeLength;

        public SegmentGeometry Transform(Matrix4x4 transform) => Create(GeometryMath.Point(transform, point1), GeometryMath.Point(transform, point2));
    }

    /// <summary>A segment of a chain, with the chain's vertices before (ghost1) and after (ghost2) it.</summary>
    public partial struct ChainSegmentGeometry
    {
        public SegmentGeometry segment;
        public Vector2 ghost1, ghost2;

        public ChainSegmentGeometry(SegmentGeometry segment, Vector2 ghost1, Vector2 ghost2)
        {
            this.segment = segment;
            this.ghost1 = ghost1;
            this.ghost2 = ghost2;
        }

        public static ChainSegmentGeometry defaultGeometry => new ChainSegmentGeometry(SegmentGeometry.defaultGeometry, new Vector2(-1.5f, 0f), new Vector2(1.5f, 0f));
        public bool isValid => segment.isValid && GeometryMath.IsFinite(ghost1) && GeometryMath.IsFinite(ghost2);

        public ChainSegmentGeometry Transform(Matrix4x4 transform) =>
            new ChainSegmentGeometry(segment.Transform(transform), GeometryMath.Point(transform, ghost1), GeometryMath.Point(transform, ghost2));

        public static void Transform(Span<ChainSegmentGeometry> segments, Matrix4x4 transform)
        {
            for (var i = 0; i < segments.Length; i++)
                segments[i] = segments[i].Transform(transform);
        }

        /// <summary>
        /// One segment per edge, each placed by transform. A loop (at least three vertices) joins
        /// the last vertex to the first; an open chain uses its first and last vertices as ghosts
        /// only, so n vertices give n - 3 segments. Too few vertices give an uncreated array.
        /// </summary>
        public static NativeArray<ChainSegmentGeometry> CreateSegments(ReadOnlySpan<Vector2> vertices, PhysicsTransform transform, bool isLoop, Allocator allocator)
        {
            var count = isLoop ? vertices.Length : vertices.Length - 3;
            if (vertices.Length < (isLoop ? 3 : 4))
                return default;

            var segments = new NativeArray<ChainSegmentGeometry>(count, allocator);
            UpdateSegments(segments.AsSpan(), vertices, transform, isLoop);
            return segments;
        }

        /// <summary>Rewrites the segments in place from the vertices, as CreateSegments builds them.</summary>
        public static void UpdateSegments(Span<ChainSegmentGeometry> segments, ReadOnlySpan<Vector2> vertices, PhysicsTransform transform, bool isLoop)
        {
            var n = vertices.Length;
            var count = Math.Min(segments.Length, isLoop ? n : n - 3);
            for (var i = 0; i < count; i++)
            {
                // An open chain starts at its second vertex; a loop wraps around.
                var first = isLoop ? i : i + 1;
                segments[i] = new ChainSegmentGeometry(
                    SegmentGeometry.Create(At(vertices, first, transform), At(vertices, first + 1, transform)),
                    At(vertices, first - 1, transform), At(vertices, first + 2, transform));
            }
        }

        static Vector2 At(ReadOnlySpan<Vector2> vertices, int index, PhysicsTransform transform) =>
            transform.TransformPoint(vertices[(index + vertices.Length) % vertices.Length]);
    }

    /// <summary>A convex polygon of at most eight vertices in counter-clockwise order, with a rounding radius.</summary>
    public partial struct PolygonGeometry
    {
        internal const int MaxVertices = 8;

        Vector2[] m_Vertices;
        public float radius;

        public int count => m_Vertices?.Length ?? 0;
        public ReadOnlySpan<Vector2> AsReadOnlySpan() => m_Vertices;

        public static PolygonGeometry defaultGeometry =>
            Create(new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }, 0f);

        public bool isValid
        {
            get
            {
                var n = count;
                if (n < 3 || n > MaxVertices || !float.IsFinite(radius) || radius < 0f)
                    return false;
                var area = 0f;
                for (var i = 0; i < n; i++)
                {
                    Vector2 a = m_Vertices[i], b = m_Vertices[(i + 1) % n], c = m_Vertices[(i + 2) % n];
                    if (!GeometryMath.IsFinite(a) || GeometryMath.Cross(b - a, c - b) <= 0f)
                        return false;
                    area += GeometryMath.Cross(a, b);
                }
                return area * 0.5f > PhysicsWorld.minEdgeLength * PhysicsWorld.minEdgeLength;
            }
        }

        /// <summary>The convex hull of the points, counter-clockwise, without repeated or collinear points.</summary>
        public static PolygonGeometry Create(ReadOnlySpan<Vector2> vertices, float radius)
        {
            // Monotone chain: sort by x then y, build the lower and upper hulls.
            var points = vertices.ToArray();
            Array.Sort(points, (a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var hull = new List<Vector2>();
            for (var pass = 0; pass < 2; pass++)
            {
                var start = hull.Count;
                for (var k = 0; k < points.Length; k++)
                {
                    var p = points[pass == 0 ? k : points.Length - 1 - k];
                    while (hull.Count >= start + 2 && GeometryMath.Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 1]) <= 0f)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return new PolygonGeometry { m_Vertices = hull.ToArray(), radius = radius };
        }

        /// <summary>Splits a simple outline, placed by transform, into convex polygons.</summary>
        public static NativeArray<PolygonGeometry> CreatePolygons(ReadOnlySpan<Vector2> vertices, PhysicsTransform transform, Allocator allocator)
        {
            return PhysicsComposer.ToNativeArray(PhysicsComposer.Decompose(PhysicsComposer.Outlines(vertices, transform), MaxVertices, Vector2.one, out _));
        }

        public PolygonGeometry Transform(Matrix4x4 transform, bool scaleRadius)
        {
            var n = count;
            var vertices = new Vector2[n];
            // A mirroring matrix turns the winding around, so the order is reversed to keep it counter-clockwise.
            var mirrored = transform.m00 * transform.m11 - transform.m01 * transform.m10 < 0f;
            for (var i = 0; i < n; i++)
                vertices[mirrored ? n - 1 - i : i] = GeometryMath.Point(transform, m_Vertices[i]);
            return new PolygonGeometry { m_Vertices = vertices, radius = scaleRadius ? radius * GeometryMath.RadiusScale(transform) : radius };
        }

        public static void Transform(Span<PolygonGeometry> polygons, Matrix4x4 transform, bool scaleRadius)
        {
            for (var i = 0; i < polygons.Length; i++)
                polygons[i] = polygons[i].Transform(transform, scaleRadius);
        }
    }

    /// <summary>A closed outline, as the composer's chain output gives it.</summary>
    public partial struct ChainGeometry
    {
        internal Vector2[] m_Vertices;

        public ReadOnlySpan<Vector2> vertices => m_Vertices;
    }

    static class GeometryMath
    {
        internal static bool IsFinite(Vector2 v) => float.IsFinite(v.x) && float.IsFinite(v.y);
        internal static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        internal static Vector2 Point(Matrix4x4 transform, Vector2 point) => transform.MultiplyPoint3x4(point);
        internal static float RadiusScale(Matrix4x4 transform) =>
            MathF.Max(((Vector2)transform.MultiplyVector(Vector3.right)).magnitude, ((Vector2)transform.MultiplyVector(Vector3.up)).magnitude);
    }
}
