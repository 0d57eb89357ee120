/*
 * Keeps three static caches per sprite: the imported contour group, hull polygons for each
 * vertex-limit and Delaunay setting, and closed-loop chain segments. Polygons and segments are
 * derived from the cached contour group on first request. They are held in persistent native
 * arrays that the cache owns, and callers receive read-only spans over them. Invalidate disposes
 * one sprite's arrays, removes that sprite from all three caches and raises the change event.
 * Entering or exiting play mode and code unloading dispose and clear everything.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using Unity.Scripting.LifecycleManagement;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Memoizes each Sprite's <see cref="PolygonGeometry"/> and <see cref="ChainSegmentGeometry"/>
    /// collections keyed by sprite, so repeated physics access reuses the first computation instead
    /// of rebuilding it. Cached collections are shared and treat as read-only.
    /// </summary>
    public static class PhysicsSpriteCache
    {
        /// <summary>
        /// Polygons also depend on the hull settings, so one sprite can own several polygon
        /// entries.
        /// </summary>
        readonly struct PolygonKey : IEquatable<PolygonKey>
        {
            public readonly Sprite sprite;
            public readonly int maxPolygonVertices;
            public readonly bool useDelaunay;

            public PolygonKey(Sprite sprite, int maxPolygonVertices, bool useDelaunay)
            {
                this.sprite = sprite;
                this.maxPolygonVertices = maxPolygonVertices;
                this.useDelaunay = useDelaunay;
            }

            /// <summary>
            /// The sprite is matched by reference identity together with both settings.
            /// </summary>
            public bool Equals(PolygonKey other) => ReferenceEquals(sprite, other.sprite)
                && maxPolygonVertices == other.maxPolygonVertices
                && useDelaunay == other.useDelaunay;

            public override bool Equals(object obj) => obj is PolygonKey other && Equals(other);
            public override int GetHashCode() => HashCode.Combine(sprite, maxPolygonVertices, useDelaunay);
        }

        readonly struct PolygonEntry
        {
            public readonly NativeArray<PolygonGeometry> polygons;
            /// <summary>
            /// Stored so that cache hits report the same rejected count as the first build.
            /// </summary>
            public readonly int rejectedGeometryCount;

            public PolygonEntry(NativeArray<PolygonGeometry> polygons, int rejectedGeometryCount)
            {
                this.polygons = polygons;
                this.rejectedGeometryCount = rejectedGeometryCount;
            }
        }

        [NoAutoStaticsCleanup]
        static readonly Dictionary<Sprite, ContourGroupGeometry> s_Contours = new();
        [NoAutoStaticsCleanup]
        static readonly Dictionary<PolygonKey, PolygonEntry> s_Polygons = new();
        [NoAutoStaticsCleanup]
        static readonly Dictionary<Sprite, NativeArray<ChainSegmentGeometry>> s_Segments = new();
        /// <summary>
        /// Reused list of keys to remove, because the dictionary cannot be modified while it is
        /// being enumerated.
        /// </summary>
        [NoAutoStaticsCleanup]
        static readonly List<PolygonKey> s_PolygonRemovalScratch = new();

        /// <summary>
        /// Imported source contours as supplied by the caller, with a null Sprite represented as a
        /// null group. Retrieval does not convert or reorder outlines.
        /// </summary>
        public static ContourGroupGeometry GetContourGroup(Sprite sprite)
        {
            // Unity's == also treats a destroyed sprite as null, so both cases return before the
            // dictionary lookup.
            if (sprite == null)
                return null;

            if (s_Contours.TryGetValue(sprite, out var contourGroup))
                return contourGroup;

            contourGroup = BuildContourGroup(sprite);
            s_Contours.Add(sprite, contourGroup);
            return contourGroup;
        }

        static ContourGroupGeometry BuildContourGroup(Sprite sprite)
        {
            var contourGroup = new ContourGroupGeometry();
            var outlineCount = sprite.GetPhysicsOutlineCount();
            for (var outlineIndex = 0; outlineIndex < outlineCount; ++outlineIndex)
            {
                var vertices = sprite.GetPhysicsOutline(outlineIndex);
                // Outlines with fewer than three vertices cannot enclose an area and are skipped.
                if (vertices.Length < 3)
                    continue;

                var contour = new ContourGeometry(vertices.Length);
                for (var index = 0; index < vertices.Length; ++index)
                    contour.Add(vertices[index]);

                contourGroup.Add(contour);
            }

            return contourGroup;
        }

        /// <summary>
        /// Returns the sprite's polygonized physics collision geometry, cached once per sprite.
        /// The span is shared cached data and must be treat as read-only.
        /// </summary>
        public static ReadOnlySpan<PolygonGeometry> GetPolygons(
            Sprite sprite,
            int maxPolygonVertices,
            bool useDelaunay,
            out int rejectedGeometryCount)
        {
            if (sprite == null)
            {
                rejectedGeometryCount = 0;
                return ReadOnlySpan<PolygonGeometry>.Empty;
            }

            var key = new PolygonKey(sprite, maxPolygonVertices, useDelaunay);
            if (!s_Polygons.TryGetValue(key, out var entry))
            {
                NativeArray<PolygonGeometry> polygons = default;
                var contours = GetContourGroup(sprite);
                rejectedGeometryCount = 0;
                // Missing or invalid contours leave polygons uncreated, and that empty result
                // is cached too, so no rebuild is attempted until invalidation.
                if (contours != null && contours.isValid)
                {
                    // Persistent allocation because the array outlives this call and stays
                    // owned by the cache until Invalidate or ClearAll.
                    polygons = contours.CreatePolygons(PhysicsTransform.identity, maxPolygonVertices, useDelaunay, out rejectedGeometryCount, Allocator.Persistent);
                }

                entry = new PolygonEntry(polygons, rejectedGeometryCount);
                s_Polygons.Add(key, entry);
            }
            else
            {
                rejectedGeometryCount = entry.rejectedGeometryCount;
            }

            // An uncreated array stands for no geometry and is returned as an empty span.
            if (!entry.polygons.IsCreated)
                return ReadOnlySpan<PolygonGeometry>.Empty;

            return entry.polygons.AsReadOnlySpan();
        }

        /// <summary>
        /// Returns the sprite's closed-loop physics collision segments, cached once per sprite.
        /// The span is shared cached data and must be treat as read-only.
        /// </summary>
        public static ReadOnlySpan<ChainSegmentGeometry> GetSegments(Sprite sprite)
        {
            if (sprite == null)
                return ReadOnlySpan<ChainSegmentGeometry>.Empty;

            if (!s_Segments.TryGetValue(sprite, out var segments))
            {
                var contours = GetContourGroup(sprite);
                // Keyed by sprite only, since segment creation takes no settings; an empty result
                // is cached as an uncreated array.
                segments = contours != null && contours.isValid
                    ? contours.CreateSegments(PhysicsTransform.identity, true, Allocator.Persistent)
                    : default;
                s_Segments.Add(sprite, segments);
            }

            if (!segments.IsCreated)
                return ReadOnlySpan<ChainSegmentGeometry>.Empty;

            return segments.AsReadOnlySpan();
        }

        /// <summary>
        /// Drops all cached geometry for the sprite notifies dependent physics areas that the geometry changed.
        /// </summary>
        public static void Invalidate(Sprite sprite)
        {
            if (sprite == null)
                return;

            // Arrays are disposed before their entries are removed, so the cache never hands out a
            // disposed array.
            RemoveSpritePolygons(sprite);

            if (s_Segments.TryGetValue(sprite, out var segments))
            {
                if (segments.IsCreated)
                    segments.Dispose();

                s_Segments.Remove(sprite);
            }

            s_Contours.Remove(sprite);
            // Raised after all three caches are cleared, so handlers that rebuild geometry read
            // fresh data.
            PhysicsSpriteExtensions.RaiseGeometryChanged(sprite);
        }

        static void RemoveSpritePolygons(Sprite sprite)
        {
            s_PolygonRemovalScratch.Clear();
            // Scans every polygon entry, because one sprite may have several keys with different
            // hull settings.
            foreach (var pair in s_Polygons)
            {
                if (!ReferenceEquals(pair.Key.sprite, sprite))
                    continue;

                if (pair.Value.polygons.IsCreated)
                    pair.Value.polygons.Dispose();

                s_PolygonRemovalScratch.Add(pair.Key);
            }

            for (var index = 0; index < s_PolygonRemovalScratch.Count; ++index)
                s_Polygons.Remove(s_PolygonRemovalScratch[index]);

            s_PolygonRemovalScratch.Clear();
        }

        static void ClearAll()
        {
            // Every owned native array is disposed before the dictionaries are cleared, so
            // resetting leaves no allocations behind.
            foreach (var geometry in s_Polygons.Values)
            {
                if (geometry.polygons.IsCreated)
                    geometry.polygons.Dispose();
            }

            s_Polygons.Clear();

            foreach (var segments in s_Segments.Values)
            {
                if (segments.IsCreated)
                    segments.Dispose();
            }

            s_Segments.Clear();
            s_Contours.Clear();
        }

        [OnEnteringPlayMode, OnExitingPlayMode]
        static void OnPlayModeChanged() => ClearAll();

        [OnCodeUnloading]
        static void OnCodeUnloading() => ClearAll();
    }
}
