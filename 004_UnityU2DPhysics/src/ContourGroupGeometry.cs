/*
 * Holds a serializable list of ContourGeometry and builds collision geometry from the whole set.
 * The validity checks need a non-empty list in which every entry is non-null and passes the
 * matching per-contour check. Transform methods return a new group of transformed copies. For
 * polygons, a single contour is delegated directly. Otherwise each usable contour is added as a
 * Merge layer to a temporary PhysicsComposer, placed by the caller's transform combined with its
 * own transformation, and polygons are read back before the composer is disposed. Segments are
 * created per contour and concatenated, without merging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Stores a set of one or more contours.
    /// </summary>
    [Serializable]
    public sealed class ContourGroupGeometry : IEnumerable<ContourGeometry>
    {
        /// <summary>
        /// Must match the name of the serialized contour list field below.
        /// </summary>
        internal const string ContoursFieldName = "m_Contours";

        [SerializeField]
        List<ContourGeometry> m_Contours;

        /// <summary>
        /// Creates an empty contour group.
        /// </summary>
        public ContourGroupGeometry()
        {
            m_Contours = new List<ContourGeometry>();
        }

        /// <summary>
        /// Creates a contour group from contours.
        /// </summary>
        /// <param name="contours">The contours.</param>
        public ContourGroupGeometry(IEnumerable<ContourGeometry> contours)
        {
            // Only the references are copied, so the group shares the contour objects with the
            // source.
            m_Contours = new List<ContourGeometry>(contours);
        }

        /// <summary>
        /// Gets a group holding the default unit square contour.
        /// </summary>
        public static ContourGroupGeometry defaultGeometry
        {
            // A new group holding a new unit square is built on every access.
            get { return new ContourGroupGeometry(new[] { ContourGeometry.defaultGeometry }); }
        }

        /// <summary>
        /// Gets the number of contours in the group.
        /// </summary>
        public int contourCount
        {
            get { return m_Contours.Count; }
        }

        /// <summary>
        /// Gets a contour in the group.
        /// </summary>
        public ContourGeometry this[int index]
        {
            // There is no setter; the stored reference is returned, so editing it edits the group.
            get { return m_Contours[index]; }
        }

        /// <summary>
        /// Gets whether the group has contours and all contours are structurally valid.
        /// </summary>
        public bool isValid
        {
            get
            {
                if (m_Contours.Count == 0)
                    return false;

                for (int i = 0; i < m_Contours.Count; ++i)
                {
                    var contour = m_Contours[i];
                    // Add and Insert accept null, but any null entry makes the group invalid here.
                    if (contour == null || !contour.isValid)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets whether the group has contours and all contours have
        /// edges longer than minEdgeLength.
        /// </summary>
        public bool areEdgesValid
        {
            get
            {
                if (m_Contours.Count == 0)
                    return false;

                for (int i = 0; i < m_Contours.Count; ++i)
                {
                    var contour = m_Contours[i];
                    // Each contour checks only its own closed loop; edges are never compared
                    // across contours.
                    if (contour == null || !contour.areEdgesValid)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Appends a contour.
        /// </summary>
        /// <param name="contour">The contour.</param>
        public void Add(ContourGeometry contour)
        {
            m_Contours.Add(contour);
        }

        /// <summary>
        /// Inserts a contour at the specified index.
        /// </summary>
        /// <param name="index">The insertion index.</param>
        /// <param name="contour">The contour.</param>
        public void Insert(int index, ContourGeometry contour)
        {
            m_Contours.Insert(index, contour);
        }

        /// <summary>
        /// Removes the contour at the specified index.
        /// </summary>
        public void RemoveAt(int index)
        {
            m_Contours.RemoveAt(index);
        }

        /// <summary>
        /// Removes all contours.
        /// </summary>
        public void Clear()
        {
            m_Contours.Clear();
        }

        /// <summary>
        /// Creates a contour group with each contour's vertices transformed by
        /// the specified transform.
        /// </summary>
        /// <param name="transform">The transform placing the geometry in engine coordinates.</param>
        public ContourGroupGeometry Transform(PhysicsTransform transform)
        {
            var transformed = new ContourGroupGeometry();
            // Every entry is dereferenced, so a null contour throws here, unlike in the creation
            // methods, which skip null entries.
            for (int i = 0; i < contourCount; ++i)
                transformed.Add(m_Contours[i].Transform(transform));
            return transformed;
        }

        /// <summary>
        /// Creates a contour group with vertices transformed by the inverse of the specified transform.
        /// This is useful for converting a shape from world-space into local-space for editing.
        /// </summary>
        /// <param name="transform">The transform whose inverse will be applied to each vertex.</param>
        public ContourGroupGeometry InverseTransform(PhysicsTransform transform)
        {
            var transformed = new ContourGroupGeometry();
            for (int i = 0; i < contourCount; ++i)
                transformed.Add(m_Contours[i].InverseTransform(transform));
            return transformed;
        }

        /// <summary>
        /// Creates a transformed contour group.
        /// </summary>
        /// <param name="transform">The matrix to apply to each vertex.</param>
        public ContourGroupGeometry Transform(Matrix4x4 transform)
        {
            var transformed = new ContourGroupGeometry();
            for (int i = 0; i < contourCount; ++i)
                transformed.Add(m_Contours[i].Transform(transform));
            return transformed;
        }

        /// <summary>
        /// Creates a contour group with vertices transformed by the inverse of the specified matrix.
        /// </summary>
        /// <param name="transform">The matrix whose inverse to apply to each vertex.</param>
        public ContourGroupGeometry InverseTransform(Matrix4x4 transform)
        {
            // The inverse is computed once and the same matrix is then applied to every contour.
            transform = transform.inverse;
            return Transform(transform);
        }

        /// <summary>
        /// Creates validated polygons for the group by applying the top-level
        /// transformation to each contour and then merging the whole group.
        /// </summary>
        /// <param name="transform">Transform into the output geometry space.</param>
        /// <param name="allocator">The allocator used for the new array.</param>
        public NativeArray<PolygonGeometry> CreatePolygons(PhysicsTransform transform, Allocator allocator = Allocator.Temp)
        {
            int groupContourCount = contourCount;
            if (groupContourCount == 0)
                return default;

            // A single contour goes straight to ContourGeometry.CreatePolygons, so no composer is
            // created and no Delaunay option applies.
            if (groupContourCount == 1)
                return m_Contours[0].CreatePolygons(transform, allocator);

            // Declared outside the try block so the finally block can reach it.
            PhysicsComposer composer = default;
            NativeArray<PolygonGeometry> polygons;
            try
            {
                composer = PhysicsComposer.Create(Allocator.Temp);
                // This overload always enables Delaunay and leaves maxPolygonVertices at the
                // composer's value.
                composer.useDelaunay = true;

                foreach (var contour in m_Contours)
                {
                    // Null contours and those with fewer than three vertices are skipped silently;
                    // if every one is skipped, the composer's output from no layers is returned.
                    if (contour == null || contour.vertexCount < 3)
                        continue;

                    var vertices = contour.CopyVertices(Allocator.Temp);
                    // Each temporary vertex copy is freed as soon as its layer has been added.
                    using (vertices)
                    {
                        // Each contour is placed by the caller's transform combined with its own
                        // transformation, then added with the Merge operation.
                        composer.AddLayer(vertices.AsReadOnlySpan(), transform.MultiplyTransform(contour.transformation),
                            PhysicsComposer.Operation.Merge);
                    }
                }

                // A unit vertex scale is passed, and the result uses the caller's allocator so it
                // outlives the composer.
                polygons = composer.CreatePolygonGeometry(Vector2.one, allocator);
            }
            finally
            {
                // Runs on success and on exception, so the composer is always released.
                composer.Dispose();
            }

            return polygons;
        }

        /// <summary>
        /// Creates validated polygons for the group with explicit composer output settings.
        /// Contours are merged with one another.
        /// </summary>
        /// <param name="transform">Transform into the output geometry space.</param>
        /// <param name="maxPolygonVertices">Maximum vertices per output polygon, inclusive. Smaller values
        /// trade more output polygons for lower edge counts.</param>
        /// <param name="useDelaunay">True to use Delaunay triangulation, false to prefer fewer polygons.</param>
        /// <param name="rejectedGeometryCount">The number of polygons rejected by output emission.</param>
        /// <param name="allocator">The allocator used for the new array.</param>
        public NativeArray<PolygonGeometry> CreatePolygons(PhysicsTransform transform, int maxPolygonVertices, bool useDelaunay, out int rejectedGeometryCount, Allocator allocator = Allocator.Temp)
        {
            // Set before any return so the out value is defined even for an empty group.
            rejectedGeometryCount = 0;

            int groupContourCount = contourCount;
            if (groupContourCount == 0)
                return default;

            // Unlike the other overload, a single contour also goes through the composer, so
            // maxPolygonVertices and useDelaunay always take effect.
            var composer = PhysicsComposer.Create(Allocator.Temp);

            NativeArray<PolygonGeometry> polygons;
            try
            {
                composer.useDelaunay = useDelaunay;
                composer.maxPolygonVertices = maxPolygonVertices;

                foreach (var contour in m_Contours)
                {
                    if (contour == null || contour.vertexCount < 3)
                        continue;

                    var vertices = contour.CopyVertices(Allocator.Temp);
                    using (vertices)
                    {
                        composer.AddLayer(vertices.AsReadOnlySpan(), transform.MultiplyTransform(contour.transformation),
                            PhysicsComposer.Operation.Merge);
                    }
                }

                polygons = composer.CreatePolygonGeometry(Vector2.one, allocator);
                // The count must be read before the composer is disposed in the finally block.
                rejectedGeometryCount = composer.rejectedGeometryCount;
            }
            finally
            {
                composer.Dispose();
            }

            return polygons;
        }

        /// <summary>
        /// Creates chain segments for all contours in the group by
        /// applying the top-level transformation to each contour.
        /// </summary>
        /// <param name="transform">Transform into the output geometry space.</param>
        /// <param name="isLoop">Whether each contour should be treated as a closed loop.</param>
        /// <param name="allocator">The allocator used for the new array.</param>
        public NativeArray<ChainSegmentGeometry> CreateSegments(PhysicsTransform transform, bool isLoop, Allocator allocator = Allocator.Temp)
        {
            int groupContourCount = contourCount;
            if (groupContourCount == 0)
                return default;

            if (groupContourCount == 1)
                return m_Contours[0].CreateSegments(transform, isLoop, allocator);

            var segments = new NativeList<ChainSegmentGeometry>(Allocator.Temp);
            try
            {
                for (int i = 0; i < groupContourCount; ++i)
                {
                    var contour = m_Contours[i];
                    // Contours with two vertices still reach CreateSegments, which returns an
                    // uncreated array for them because it needs three (loop) or four (open).
                    if (contour == null || contour.vertexCount < 2)
                        continue;

                    // Each contour is welded and segmented independently; no segments join one
                    // contour to another.
                    var contourSegments = contour.CreateSegments(transform, isLoop, Allocator.Temp);
                    if (contourSegments.IsCreated)
                    {
                        segments.AddRange(contourSegments);
                        contourSegments.Dispose();
                    }
                }

                // No segments gives an uncreated array rather than an empty one. Otherwise the
                // list is copied with the caller's allocator, since the temporary list is freed in
                // the finally block.
                return segments.IsEmpty ? default : segments.ToArray(allocator);
            }
            finally
            {
                segments.Dispose();
            }
        }

        /// <summary>
        /// Gets an enumerator over the contours.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(m_Contours);
        }

        IEnumerator<ContourGeometry> IEnumerable<ContourGeometry>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Enumerates contours in stored order.
        /// </summary>
        public struct Enumerator : IEnumerator<ContourGeometry>
        {
            readonly List<ContourGeometry> m_List;
            int m_Index;

            internal Enumerator(List<ContourGeometry> list)
            {
                m_List = list;
                m_Index = -1;
            }

            /// <summary>
            /// Gets the current contour.
            /// </summary>
            public ContourGeometry Current
            {
                // Reading before the first MoveNext or after the end throws from the list indexer.
                get { return m_List[m_Index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            /// <summary>
            /// Moves to the next contour.
            /// </summary>
            public bool MoveNext()
            {
                // A default-constructed enumerator has no list and reports no items; changes to
                // the list during enumeration are not detected.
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
