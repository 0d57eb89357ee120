/*
 * Holds one closed outline as an editable, serializable list of local vertices, plus its own
 * PhysicsTransform. It offers structural checks (vertex count, edge length, winding) and creates
 * transformed copies that keep that transformation. It also converts the outline to polygons or
 * chain segments. Both conversions copy the vertices into a temporary native array, combine the
 * caller's transform with the contour's own via MultiplyTransform, and pass the result to the
 * low-level physics creators. WeldVertices and CopyVertices are also used by PathGeometry and
 * ContourGroupGeometry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Stores a closed contour.
    /// </summary>
    [Serializable]
    public sealed class ContourGeometry : IEnumerable<Vector2>
    {
        /// <summary>
        /// These strings must match the names of the serialized fields declared below.
        /// </summary>
        internal const string VerticesFieldName = "m_Vertices";
        internal const string TransformationFieldName = "m_Transformation";

        // Squared rotation direction length below which the serialized transformation is treated as never authored.
        const float NeverAuthoredDirectionLengthSqr = 1e-8f;

        /// <summary>
        /// Stored order defines both the edges and the winding; for the closed-loop checks the last
        /// vertex connects back to the first.
        /// </summary>
        [SerializeField]
        List<Vector2> m_Vertices;

        /// <summary>
        /// The initializer only covers construction in code; a serialized value whose rotation
        /// direction is near zero is replaced by the transformation getter.
        /// </summary>
        [SerializeField]
        PhysicsTransform m_Transformation = PhysicsTransform.identity;

        /// <summary>
        /// Creates a contour with no vertices.
        /// </summary>
        public ContourGeometry()
        {
            m_Vertices = new List<Vector2>();
        }

        /// <summary>
        /// Creates a contour with a vertex capacity.
        /// </summary>
        /// <param name="capacity">The initial vertex capacity.</param>
        public ContourGeometry(int capacity)
        {
            m_Vertices = new List<Vector2>(capacity);
        }

        /// <summary>
        /// Creates a contour from ordered vertices.
        /// </summary>
        /// <param name="vertices">The contour vertices in local coordinates.</param>
        public ContourGeometry(IEnumerable<Vector2> vertices)
        {
            // The List constructor copies the sequence, so later changes to the source do not
            // affect the contour.
            m_Vertices = new List<Vector2>(vertices);
        }

        /// <summary>
        /// Gets a unit square using engine x-right, y-up coordinates.
        /// </summary>
        public static ContourGeometry defaultGeometry
        {
            // A new instance is built on every access, wound counter-clockwise; isClockwise
            // returns false for it because its edge sum is -2.
            get { return new ContourGeometry(new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) }); }
        }

        /// <summary>
        /// Gets the number of stored vertices.
        /// </summary>
        public int vertexCount
        {
            get { return m_Vertices.Count; }
        }

        /// <summary>
        /// Gets or sets the contour's transformation, applied after the output
        /// transform when creating geometry.
        /// </summary>
        public PhysicsTransform transformation
        {
            get
            {
                // The getter writes back identity when the stored rotation is near zero, so that
                // value is repaired on first read. A zero-rotation value assigned through the
                // setter is likewise replaced on the next read.
                if (IsNeverAuthored(m_Transformation))
                    m_Transformation = PhysicsTransform.identity;
                return m_Transformation;
            }
            set { m_Transformation = value; }
        }

        /// <summary>
        /// Gets or sets a contour vertex in local coordinates.
        /// </summary>
        public Vector2 this[int index]
        {
            get { return m_Vertices[index]; }
            set { m_Vertices[index] = value; }
        }

        /// <summary>
        /// Gets whether the vertices describe a polygon candidate.
        /// </summary>
        public bool isValid
        {
            // Only the count is checked; duplicate or collinear vertices still pass.
            get { return m_Vertices.Count >= 3; }
        }

        /// <summary>
        /// Gets whether all closed-loop edges are longer than the minimum edge length.
        /// </summary>
        public bool areEdgesValid
        {
            get
            {
                int count = m_Vertices.Count;

                // With exactly two vertices, the loop below checks the same edge in both
                // directions.
                if (count < 2)
                    return false;

                float minEdgeLengthSqr = PhysicsWorld.minEdgeLength * PhysicsWorld.minEdgeLength;
                for (int i = 0; i < count; ++i)
                {
                    // Index wraps from the last vertex to 0 so the closing edge is checked too.
                    int next = i + 1 == count ? 0 : i + 1;
                    // The comparison is <=, so an edge exactly minEdgeLength long fails.
                    if ((m_Vertices[next] - m_Vertices[i]).sqrMagnitude <= minEdgeLengthSqr)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets whether the stored vertex order is clockwise in engine space.
        /// </summary>
        public bool isClockwise
        {
            get
            {
                int count = m_Vertices.Count;
                // Fewer than three vertices gives false, so false does not by itself mean
                // counter-clockwise.
                if (count < 3)
                    return false;

                // The sum of (dx * ySum) over every edge, including the closing one, is
                // accumulated in double to limit rounding; a positive total means clockwise with y
                // up. A zero-area contour sums to 0 and reports false.
                double edgeSum = 0.0;
                Vector2 previous = m_Vertices[count - 1];
                for (int i = 0; i < count; ++i)
                {
                    Vector2 current = m_Vertices[i];
                    edgeSum += (double)(current.x - previous.x) * (current.y + previous.y);
                    previous = current;
                }

                return edgeSum > 0.0;
            }
        }

        /// <summary>
        /// Appends a vertex.
        /// </summary>
        public void Add(Vector2 vertex)
        {
            m_Vertices.Add(vertex);
        }

        /// <summary>
        /// Inserts a vertex at the specified index.
        /// </summary>
        public void Insert(int index, Vector2 vertex)
        {
            m_Vertices.Insert(index, vertex);
        }

        /// <summary>
        /// Removes the vertex at the specified index.
        /// </summary>
        public void RemoveAt(int index)
        {
            m_Vertices.RemoveAt(index);
        }

        /// <summary>
        /// Removes all vertices.
        /// </summary>
        public void Clear()
        {
            m_Vertices.Clear();
        }

        /// <summary>
        /// Reverses vertex order. This changes winding without changing the contour path.
        /// </summary>
        public void Reverse()
        {
            m_Vertices.Reverse();
        }

        /// <summary>
        /// Creates a contour with vertices transformed by the specified transform.
        /// The contour's transformation is kept.
        /// </summary>
        public ContourGeometry Transform(PhysicsTransform transform)
        {
            // The copy gets this contour's transformation through the getter, so a near-zero
            // rotation arrives as identity. Only the vertices are moved, and this contour is left
            // unchanged.
            var transformed = new ContourGeometry(vertexCount)
            {
                transformation = transformation,
            };
            for (int i = 0; i < vertexCount; ++i)
                transformed.Add(transform.TransformPoint(m_Vertices[i]));
            return transformed;
        }

        /// <summary>
        /// Creates a contour with vertices transformed by the inverse of the specified transform.
        /// This is useful for converting a shape from world-space into local-space for editing.
        /// </summary>
        /// <param name="transform">The transform whose inverse will be applied to each vertex.</param>
        public ContourGeometry InverseTransform(PhysicsTransform transform)
        {
            var transformed = new ContourGeometry(vertexCount)
            {
                transformation = transformation,
            };
            for (int i = 0; i < vertexCount; ++i)
                transformed.Add(transform.InverseTransformPoint(m_Vertices[i]));
            return transformed;
        }

        /// <summary>
        /// Creates a contour with vertices transformed by the specified matrix.
        /// </summary>
        /// <param name="transform">The matrix to apply to each vertex.</param>
        public ContourGeometry Transform(Matrix4x4 transform)
        {
            var transformed = new ContourGeometry(vertexCount)
            {
                transformation = transformation,
            };
            for (int i = 0; i < vertexCount; ++i)
                transformed.Add(transform.MultiplyPoint3x4(m_Vertices[i]));
            return transformed;
        }

        /// <summary>
        /// Creates a contour with vertices transformed by the inverse of the specified matrix.
        /// </summary>
        public ContourGeometry InverseTransform(Matrix4x4 transform)
        {
            transform = transform.inverse;
            return Transform(transform);
        }

        /// <summary>
        /// Creates validated polygons from this contour. The returned NativeArray
        /// is owned by the caller.
        /// </summary>
        /// <param name="transform">Transform into the output geometry space.</param>
        /// <param name="allocator">Allocator for the returned array.</param>
        public NativeArray<PolygonGeometry> CreatePolygons(PhysicsTransform transform, Allocator allocator = Allocator.Temp)
        {
            // Fewer than three vertices returns an uncreated array, which callers detect with
            // IsCreated.
            if (vertexCount < 3)
                return default;

            var vertices = CopyVertices(Allocator.Temp);
            try
            {
                // No welding happens on this path, unlike CreateSegments. The temporary copy is
                // freed in the finally block even if creation throws, while the returned array
                // uses the caller's allocator.
                return PolygonGeometry.CreatePolygons(vertices.AsReadOnlySpan(), transform.MultiplyTransform(transformation), allocator);
            }
            finally
            {
                vertices.Dispose();
            }
        }

        /// <summary>
        /// Creates chain segments from the ordered contour edges after welding
        /// near-duplicate vertices. The returned NativeArray is owned by the caller.
        /// </summary>
        /// <param name="transform">Transform into the output geometry space.</param>
        /// <param name="isLoop">Whether the contour should be treated as a closed loop.</param>
        /// <param name="allocator">Allocator for the returned array.</param>
        public NativeArray<ChainSegmentGeometry> CreateSegments(PhysicsTransform transform, bool isLoop, Allocator allocator = Allocator.Temp)
        {
            // An open chain needs one more vertex than a loop. PathGeometry's padded open chains
            // likewise yield vertices-minus-three segments, so four vertices give one segment.
            int minimumVertexCount = isLoop ? 3 : 4;
            if (vertexCount < minimumVertexCount)
                return default;

            var vertices = CopyVertices(Allocator.Temp);
            try
            {
                var weldedVertices = vertices.AsSpan();
                // Welding rewrites only the temporary copy. The count is checked again because
                // welding can fall below the minimum; a loop of (0,0),(0,0),(1,0) welds to two
                // vertices and returns uncreated.
                int weldedVertexCount = WeldVertices(weldedVertices, isLoop);
                if (weldedVertexCount < minimumVertexCount)
                    return default;

                // Only the welded prefix of the copy is segmented.
                return ChainSegmentGeometry.CreateSegments(weldedVertices.Slice(0, weldedVertexCount),
                    transform.MultiplyTransform(transformation), isLoop, allocator);
            }
            finally
            {
                vertices.Dispose();
            }
        }

        static bool IsNeverAuthored(PhysicsTransform placement)
        {
            return IsNeverAuthored(placement.rotation.direction);
        }

        // A zero rotation direction means the serialized transformation was never authored.
        internal static bool IsNeverAuthored(Vector2 rotationDirection)
        {
            return rotationDirection.sqrMagnitude < NeverAuthoredDirectionLengthSqr;
        }

        // Drops vertices too close to the previously kept one; for loops, also
        // drops trailing vertices too close to the first.
        internal static int WeldVertices(Span<Vector2> vertices, bool isLoop)
        {
            // Each vertex is compared with the last one kept, not with its original neighbour.
            // With points at 0, 0.6d and 1.2d, where d is the minimum edge length, 0.6d is dropped
            // and 1.2d is kept.
            int writeIndex = 0;
            for (int i = 0; i < vertices.Length; ++i)
            {
                if (writeIndex > 0 && PathGeometry.AreTooClose(vertices[writeIndex - 1], vertices[i]))
                    continue;

                vertices[writeIndex++] = vertices[i];
            }

            // For loops, trailing vertices that sit on top of the first are trimmed. The trim
            // stops once fewer than three remain, so the result can be two; CreateSegments then
            // rejects it.
            if (isLoop)
            {
                while (writeIndex >= 3 && PathGeometry.AreTooClose(vertices[writeIndex - 1], vertices[0]))
                    --writeIndex;
            }

            return writeIndex;
        }

        internal NativeArray<Vector2> CopyVertices(Allocator allocator)
        {
            int vertexCount = this.vertexCount;
            // The caller picks the allocator and must dispose the returned array.
            var vertices = new NativeArray<Vector2>(vertexCount, allocator);
            for (int i = 0; i < vertexCount; ++i)
                vertices[i] = m_Vertices[i];
            return vertices;
        }

        /// <summary>
        /// Gets an enumerator over the contour vertices.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            // A foreach over ContourGeometry uses this struct directly, while the interface
            // methods below return it boxed. Changes to the list during enumeration are not
            // detected.
            return new Enumerator(m_Vertices);
        }

        IEnumerator<Vector2> IEnumerable<Vector2>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enumerates contour vertices in stored order.
        /// </summary>
        public struct Enumerator : IEnumerator<Vector2>
        {
            readonly List<Vector2> m_List;
            int m_Index;

            internal Enumerator(List<Vector2> list)
            {
                m_List = list;
                m_Index = -1;
            }

            /// <summary>
            /// Gets the current vertex.
            /// </summary>
            public Vector2 Current
            {
                // Reading before the first MoveNext or after the end hits the list indexer with an
                // out-of-range index and throws.
                get { return m_List[m_Index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            /// <summary>
            /// Moves to the next vertex.
            /// </summary>
            public bool MoveNext()
            {
                // A default-constructed enumerator has no list and simply reports no items.
                return m_List != null && ++m_Index < m_List.Count;
            }

            /// <summary>
            /// Resets the enumerator.
            /// </summary>
            public void Reset()
            {
                m_Index = -1;
            }

            /// <summary>
            /// Releases enumerator resources.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
