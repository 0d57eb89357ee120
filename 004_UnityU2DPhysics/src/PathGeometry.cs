/*
 * Stores an open path as a serializable array of vertices and turns it into open chain segments.
 * The validity checks compare only consecutive vertices against minEdgeLength, with no closing
 * edge. BuildPaddedVertices copies and welds the vertices, orders them by the clockwise flag, and
 * adds a mirrored extra vertex at each end. CreateSegments and UpdateSegments both feed that
 * padded array to ChainSegmentGeometry as a non-loop chain with the identity transform.
 * UpdateSegments rewrites an existing span only when its length matches.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Stores an open chain or open path in local coordinates.
    /// </summary>
    [Serializable]
    public struct PathGeometry
    {
        internal const string VerticesFieldName = "m_Vertices";

        /// <summary>
        /// May be null in a default struct; vertexCount treats null as zero vertices.
        /// </summary>
        [SerializeField]
        Vector2[] m_Vertices;

        /// <summary>
        /// Gets or sets the chain vertices in local coordinates. An empty array is empty geometry.
        /// </summary>
        public Vector2[] vertices
        {
            readonly get { return m_Vertices; }
            // The array reference is stored as is, so later edits to the caller's array change the
            // path.
            set { m_Vertices = value; }
        }

        /// <summary>
        /// Gets the number of chain vertices.
        /// </summary>
        public readonly int vertexCount => m_Vertices?.Length ?? 0;

        /// <summary>
        /// Gets the expanded LowLevelPhysics chain segment count for the vertices.
        /// </summary>
        public readonly int segmentCount => vertexCount >= 2 ? vertexCount - 1 : 0;

        /// <summary>
        /// Gets whether the authored path has enough vertices and representable floating-point gaps to become physics segments.
        /// </summary>
        public readonly bool isValid => AreVerticesValid(m_Vertices);

        /// <summary>
        /// Gets whether the authored path has representable floating-point gaps to become physics segments.
        /// </summary>
        public readonly bool areEdgesValid
        {
            get
            {
                // Only consecutive pairs are checked; the last vertex is never compared with the
                // first.
                if (m_Vertices == null || m_Vertices.Length < 2)
                    return false;

                for (int i = 1; i < m_Vertices.Length; ++i)
                {
                    if (AreTooClose(m_Vertices[i - 1], m_Vertices[i]))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns whether path vertices have authored physics-chain edge gaps.
        /// </summary>
        public static bool AreVerticesValid(Vector2[] vertices)
        {
            // Applies the same rule as areEdgesValid, and isValid delegates here.
            if (vertices == null || vertices.Length < 2)
                return false;

            for (int i = 1; i < vertices.Length; ++i)
            {
                if (AreTooClose(vertices[i - 1], vertices[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether two points are close enough that an engine chain cannot represent their edge.
        /// </summary>
        public static bool AreTooClose(Vector2 a, Vector2 b)
        {
            // Squared lengths avoid a square root, and <= means a gap of exactly minEdgeLength
            // counts as too close.
            float minEdgeLengthSqr = PhysicsWorld.minEdgeLength * PhysicsWorld.minEdgeLength;
            return (b - a).sqrMagnitude <= minEdgeLengthSqr;
        }

        /// <summary>
        /// Gets one engine chain path using the top-level transform.
        /// </summary>
        public static PathGeometry defaultGeometry =>
            new PathGeometry
            {
                vertices = new[] { new Vector2(-0.5f, 0.0f), new Vector2(0.5f, 0.0f) },
            };

        /// <summary>
        /// Creates geometry for an open chain path. Returns an uncreated array when the path has fewer than two distinct vertices.
        /// </summary>
        public readonly NativeArray<ChainSegmentGeometry> CreateSegments(bool clockwise, Allocator allocator)
        {
            // An uncreated result means fewer than two distinct vertices; the padded array is
            // temporary and freed after segment creation.
            var vertices = BuildPaddedVertices(clockwise, Allocator.Temp);
            if (!vertices.IsCreated)
                return default;

            var segments = ChainSegmentGeometry.CreateSegments(vertices.AsReadOnlySpan(), PhysicsTransform.identity, false, allocator);
            vertices.Dispose();
            return segments;
        }

        /// <summary>
        /// Rewrites segments in place. Does nothing when the segment count does not match the path.
        /// </summary>
        public readonly void UpdateSegments(Span<ChainSegmentGeometry> segments, bool clockwise)
        {
            var vertices = BuildPaddedVertices(clockwise, Allocator.Temp);
            if (!vertices.IsCreated)
                return;

            // The padded array holds the welded vertices plus two end vertices, so the expected
            // segment count is padded length minus three. Three welded vertices give five padded
            // vertices and two segments.
            if (segments.Length != vertices.Length - 3)
            {
                vertices.Dispose();
                return;
            }

            ChainSegmentGeometry.UpdateSegments(segments, vertices.AsReadOnlySpan(), PhysicsTransform.identity, false);
            vertices.Dispose();
        }

        readonly NativeArray<Vector2> BuildPaddedVertices(bool clockwise, Allocator allocator)
        {
            int vertexCount = this.vertexCount;
            if (vertexCount < 2)
                return default;

            // A temporary copy is welded so the authored array itself is never modified.
            var authored = new NativeArray<Vector2>(vertexCount, Allocator.Temp);
            for (int i = 0; i < vertexCount; ++i)
                authored[i] = m_Vertices[i];

            // Open welding removes only consecutive near-duplicates; the first and last vertices
            // are not compared.
            int weldedVertexCount = ContourGeometry.WeldVertices(authored.AsSpan(), false);
            if (weldedVertexCount < 2)
            {
                authored.Dispose();
                return default;
            }

            var vertices = new NativeArray<Vector2>(weldedVertexCount + 2, allocator);
            for (int i = 0; i < weldedVertexCount; ++i)
                vertices[i + 1] = authored[clockwise ? i : weldedVertexCount - 1 - i];
            authored.Dispose();

            // Each end vertex reflects the second point through the first, extending the end edge
            // by its own length. With (0,0) then (1,0) the start vertex becomes (-1,0). At least
            // two welded vertices guarantee these indexes exist.
            vertices[0] = 2.0f * vertices[1] - vertices[2];
            vertices[weldedVertexCount + 1] = 2.0f * vertices[weldedVertexCount] - vertices[weldedVertexCount - 1];
            return vertices;
        }
    }
}
