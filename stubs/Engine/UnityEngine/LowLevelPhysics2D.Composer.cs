// Stand-in for the engine's 2D physics API: the composer, which turns layers of shapes into outlines
// and the outlines into convex polygons or chains. Each layer becomes closed outlines (a rounded
// shape sampled every curveStride along its curves); Clipper2 combines the layers by their
// operation in layer order; Poly2Tri splits each resulting outline, with its holes, into triangles,
// which are merged into convex polygons of at most maxPolygonVertices. A composer is a handle: its
// copies share one state.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Poly2Tri;
using Unity.Collections;

namespace UnityEngine.LowLevelPhysics2D
{
    public partial struct PhysicsComposer : IDisposable
    {
        /// <summary>Decimal places that Clipper2 keeps of each coordinate.</summary>
        const int Precision = 5;
        const float DefaultCurveStride = 0.06f;
        const float MinCurveStride = 0.02f;
        const int MaxArcSteps = 128;

        sealed class Layer
        {
            public PathsD outlines;
            public Operation operation;
            public int order;
        }

        sealed class State
        {
            public readonly List<Layer> layers = new List<Layer>();
            public int maxPolygonVertices = PolygonGeometry.MaxVertices;
            public bool useDelaunay;
            public int rejectedGeometryCount;
        }

        State m_State;

        public static PhysicsComposer Create(Allocator allocator) => new PhysicsComposer { m_State = new State() };

        public int layerCount => m_State.layers.Count;
        public int maxPolygonVertices { get => m_State.maxPolygonVertices; set => m_State.maxPolygonVertices = value; }
        public bool useDelaunay { get => m_State.useDelaunay; set => m_State.useDelaunay = value; }
        /// <summary>The pieces the last geometry request could not turn into valid geometry.</summary>
        public int rejectedGeometryCount => m_State.rejectedGeometryCount;

        public void Destroy() => m_State = null;
        public void Dispose() => m_State = null;

        public void AddLayer(ReadOnlySpan<Vector2> vertices, PhysicsTransform transform, Operation operation,
            int order = 0, float curveStride = DefaultCurveStride, bool reverseWinding = false) =>
            AddLayer(new PathsD { Outline(vertices, 0f, transform, curveStride) }, operation, order, reverseWinding);

        public void AddLayer(CircleGeometry geometry, PhysicsTransform transform, Operation operation, int order, float curveStride, bool reverseWinding) =>
            AddLayer(new PathsD { Outline(new[] { geometry.center }, geometry.radius, transform, curveStride) }, operation, order, reverseWinding);

        public void AddLayer(CapsuleGeometry geometry, PhysicsTransform transform, Operation operation, int order, float curveStride, bool reverseWinding) =>
            AddLayer(new PathsD { Outline(new[] { geometry.center1, geometry.center2 }, geometry.radius, transform, curveStride) }, operation, order, reverseWinding);

        public void AddLayer(PolygonGeometry geometry, PhysicsTransform transform, Operation operation, int order, float curveStride, bool reverseWinding) =>
            AddLayer(new PathsD { Outline(geometry.AsReadOnlySpan(), geometry.radius, transform, curveStride) }, operation, order, reverseWinding);

        /// <summary>The polygons together make one layer.</summary>
        public void AddLayer(ReadOnlySpan<PolygonGeometry> polygons, PhysicsTransform transform, Operation operation, int order, float curveStride, bool reverseWinding)
        {
            var outlines = new PathsD();
            foreach (var polygon in polygons)
                outlines.Add(Outline(polygon.AsReadOnlySpan(), polygon.radius, transform, curveStride));
            AddLayer(outlines, operation, order, reverseWinding);
        }

        /// <summary>Only the filled shape types make a layer; a proxy of another type adds nothing.</summary>
        public void AddLayer(PhysicsShape.ShapeProxy proxy, PhysicsTransform transform, Operation operation, int order, float curveStride, bool reverseWinding)
        {
            switch (proxy.shapeType)
            {
                case PhysicsShape.ShapeType.Circle: AddLayer(proxy.circleGeometry, transform, operation, order, curveStride, reverseWinding); break;
                case PhysicsShape.ShapeType.Capsule: AddLayer(proxy.capsuleGeometry, transform, operation, order, curveStride, reverseWinding); break;
                case PhysicsShape.ShapeType.Polygon: AddLayer(proxy.polygonGeometry, transform, operation, order, curveStride, reverseWinding); break;
            }
        }

        void AddLayer(PathsD outlines, Operation operation, int order, bool reverseWinding)
        {
            // Clipper2 fills by the non-zero rule, so a reversed layer covers the same area.
            if (reverseWinding)
                foreach (var outline in outlines)
                    outline.Reverse();
            m_State.layers.Add(new Layer { outlines = outlines, operation = operation, order = order });
        }

        /// <summary>Convex polygons covering the composed outlines, each vertex scaled by vertexScale; none gives an uncreated array.</summary>
        public NativeArray<PolygonGeometry> CreatePolygonGeometry(Vector2 vertexScale, Allocator allocator)
        {
            var polygons = Decompose(Compose(), maxPolygonVertices, vertexScale, out var rejected);
            m_State.rejectedGeometryCount = rejected;
            return ToNativeArray(polygons);
        }

        /// <summary>
        /// One closed chain per composed outline, each vertex scaled by vertexScale; none gives an
        /// uncreated array. jointSide holds, per chain, whether the chain bounds a hole.
        /// </summary>
        public NativeArray<ChainGeometry> CreateChainGeometry(out NativeArray<bool> jointSide, Vector2 vertexScale, Allocator allocator)
        {
            var chains = new List<ChainGeometry>();
            var holes = new List<bool>();
            var rejected = 0;
            foreach (var outline in Compose())
            {
                if (outline.Count < 3)
                {
                    rejected++;
                    continue;
                }
                chains.Add(new ChainGeometry { m_Vertices = outline.Select(p => Vector2.Scale(ToVector2(p), vertexScale)).ToArray() });
                holes.Add(!Clipper.IsPositive(outline));
            }
            m_State.rejectedGeometryCount = rejected;
            jointSide = ToNativeArray(holes);
            return ToNativeArray(chains);
        }

        /// <summary>Combines the layers in their order (equal orders in the order they were added), starting from nothing.</summary>
        PathsD Compose()
        {
            var result = new PathsD();
            foreach (var layer in m_State.layers.OrderBy(layer => layer.order))
                result = Clipper.BooleanOp(ClipTypeOf(layer.operation), result, layer.outlines, FillRule.NonZero, Precision);
            return result;
        }

        static ClipType ClipTypeOf(Operation operation) => operation switch
        {
            Operation.Merge => ClipType.Union,
            _ => ClipType.Difference,
        };

        /// <summary>
        /// The outline of the points placed by transform and rounded by radius: a point with a radius
        /// is a circle, two are a capsule, more a rounded polygon (counter-clockwise).
        /// </summary>
        static PathD Outline(ReadOnlySpan<Vector2> points, float radius, PhysicsTransform transform, float curveStride)
        {
            var outline = new PathD();
            var n = points.Length;
            var stride = MathF.Max(curveStride, MinCurveStride);
            for (var i = 0; i < n; i++)
            {
                var corner = transform.TransformPoint(points[i]);
                if (!(radius > 0f))
                {
                    outline.Add(new PointD(corner.x, corner.y));
                    continue;
                }

                // Each corner's arc turns from the outward normal of the edge before it to that of the edge after it.
                float from = 0f, sweep = 2f * MathF.PI;
                if (n > 1)
                {
                    var before = transform.rotation.Rotate(points[i] - points[(i + n - 1) % n]);
                    var after = transform.rotation.Rotate(points[(i + 1) % n] - points[i]);
                    from = MathF.Atan2(-before.x, before.y);
                    sweep = MathF.Atan2(-after.x, after.y) - from;
                    if (sweep < 0f)
                        sweep += 2f * MathF.PI;
                }
                var steps = Math.Clamp((int)MathF.Ceiling(sweep * radius / stride), n == 1 ? 8 : 1, MaxArcSteps);
                // A full circle does not repeat its first point.
                for (var k = 0; k < (n == 1 ? steps : steps + 1); k++)
                {
                    var angle = from + sweep * k / steps;
                    outline.Add(new PointD(corner.x + radius * MathF.Cos(angle), corner.y + radius * MathF.Sin(angle)));
                }
            }
            return outline;
        }

        internal static PathsD Outlines(ReadOnlySpan<Vector2> points, PhysicsTransform transform) => new PathsD { Outline(points, 0f, transform, DefaultCurveStride) };

        /// <summary>
        /// Splits the outlines (filled by the non-zero rule) into convex polygons: Poly2Tri
        /// triangulates each outer outline with its holes (a Delaunay triangulation either way), then
        /// neighbouring pieces are merged while the result stays convex and within maxVertices.
        /// </summary>
        internal static List<PolygonGeometry> Decompose(PathsD outlines, int maxVertices, Vector2 vertexScale, out int rejected)
        {
            rejected = 0;
            var tree = new PolyTreeD();
            var clipper = new ClipperD(Precision);
            clipper.AddSubject(outlines);
            clipper.Execute(ClipType.Union, FillRule.NonZero, tree);

            var pieces = new List<List<Vector2>>();
            Triangulate(tree, pieces, ref rejected);
            MergeConvex(pieces, Math.Clamp(maxVertices, 3, PolygonGeometry.MaxVertices));

            var polygons = new List<PolygonGeometry>();
            foreach (var piece in pieces)
            {
                var polygon = PolygonGeometry.Create(piece.Select(v => Vector2.Scale(v, vertexScale)).ToArray(), 0f);
                if (polygon.isValid)
                    polygons.Add(polygon);
                else
                    rejected++;
            }
            return polygons;
        }

        /// <summary>The node's children are outer outlines; their children are holes, whose children are outer outlines again.</summary>
        static void Triangulate(PolyPathD node, List<List<Vector2>> triangles, ref int rejected)
        {
            for (var i = 0; i < node.Count; i++)
            {
                var outer = node[i];
                var polygon = new Polygon(outer.Polygon.Select(p => new PolygonPoint(p.x, p.y)).ToList());
                for (var j = 0; j < outer.Count; j++)
                {
                    polygon.AddHole(new Polygon(outer[j].Polygon.Select(p => new PolygonPoint(p.x, p.y)).ToList()));
                    Triangulate(outer[j], triangles, ref rejected);
                }

                try
                {
                    P2T.Triangulate(polygon);
                }
                catch (Exception)
                {
                    // An outline Poly2Tri cannot triangulate is dropped and counted.
                    rejected++;
                    continue;
                }

                foreach (var triangle in polygon.Triangles)
                {
                    Vector2 a = ToVector2(triangle.Points[0]), b = ToVector2(triangle.Points[1]), c = ToVector2(triangle.Points[2]);
                    triangles.Add(GeometryMath.Cross(b - a, c - a) >= 0f ? new List<Vector2> { a, b, c } : new List<Vector2> { a, c, b });
                }
            }
        }

        /// <summary>Joins pieces that share an edge while the joined piece stays convex and within maxVertices.</summary>
        static void MergeConvex(List<List<Vector2>> pieces, int maxVertices)
        {
            for (var merged = true; merged;)
            {
                merged = false;
                for (var i = 0; i < pieces.Count; i++)
                {
                    for (var j = i + 1; j < pieces.Count; j++)
                    {
                        if (!TryMerge(pieces[i], pieces[j], maxVertices, out var joined))
                            continue;
                        pieces[i] = joined;
                        pieces.RemoveAt(j--);
                        merged = true;
                    }
                }
            }
        }

        static bool TryMerge(List<Vector2> a, List<Vector2> b, int maxVertices, out List<Vector2> joined)
        {
            joined = null;
            int na = a.Count, nb = b.Count;
            if (na + nb - 2 > maxVertices)
                return false;
            for (var ia = 0; ia < na; ia++)
            {
                Vector2 p = a[ia], q = a[(ia + 1) % na];
                for (var ib = 0; ib < nb; ib++)
                {
                    // Both run counter-clockwise, so a shared edge runs p to q in a and q to p in b.
                    if (!b[ib].Equals(q) || !b[(ib + 1) % nb].Equals(p))
                        continue;
                    joined = new List<Vector2>(na + nb - 2);
                    for (var k = 0; k < na; k++)
                        joined.Add(a[(ia + 1 + k) % na]);
                    for (var k = 2; k < nb; k++)
                        joined.Add(b[(ib + k) % nb]);
                    return IsConvex(joined);
                }
            }
            return false;
        }

        static bool IsConvex(List<Vector2> vertices)
        {
            var n = vertices.Count;
            for (var i = 0; i < n; i++)
                if (GeometryMath.Cross(vertices[(i + 1) % n] - vertices[i], vertices[(i + 2) % n] - vertices[(i + 1) % n]) < -1e-7f)
                    return false;
            return true;
        }

        static Vector2 ToVector2(PointD point) => new Vector2((float)point.x, (float)point.y);
        static Vector2 ToVector2(TriangulationPoint point) => new Vector2((float)point.X, (float)point.Y);

        internal static NativeArray<T> ToNativeArray<T>(List<T> items) where T : struct =>
            items.Count == 0 ? default : new NativeArray<T> { m_Items = items.ToArray() };
    }
}
