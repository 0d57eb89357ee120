/*
 * Exposes sprite physics geometry as extension methods that copy the cache's shared spans into new
 * native arrays owned by the caller. Also exposes the event raised when a sprite's cache is
 * invalidated. Invalidation goes through PhysicsSpriteCache, which calls back into
 * RaiseGeometryChanged once that sprite's entries are gone.
 */
using System;
using Unity.Collections;
using UnityEngine;
using Unity.Scripting.LifecycleManagement;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Sprite materialization APIs backed by <see cref="PhysicsSpriteCache"/>. The <c>Create*</c> methods
    /// return an owned <see cref="NativeArray{T}"/> that the caller must Dispose.
    /// </summary>
    public static class PhysicsSpriteExtensions
    {
        /// <summary>
        /// Raised whenever Invalidate discards a sprite geometry cache.
        /// </summary>
        [AutoStaticsCleanup]
        public static event Action<Sprite> physicsGeometryChanged;

        [OnCodeUnloading]
        static void OnCodeUnloading()
        {
            // Drops all subscribers when code unloads, so no handlers from the unloading code stay
            // attached.
            physicsGeometryChanged = null;
        }

        /// <summary>
        /// Returns an owned <see cref="NativeArray{T}"/> for the sprite's polygon geometry, which contains
        /// hull polygons of the sprite's contours as <see cref="PolygonGeometry"/> elements.
        /// The caller must Dispose the NativeArray after use to release native memory.
        /// </summary>
        public static NativeArray<PolygonGeometry> CreatePhysicsPolygons(this Sprite sprite, Allocator allocator = Allocator.Temp)
        {
            // Uses fixed settings of at most 8 vertices per polygon with Delaunay on, sharing the
            // cache entry with any caller that uses the same settings; the rejected count is
            // discarded.
            var recordsView = PhysicsSpriteCache.GetPolygons(sprite, 8, true, out var rejectedShapeCount);
            // An empty result returns an uncreated default array, so callers should check
            // IsCreated before using or disposing it.
            if (recordsView.Length == 0)
                return default;

            var nativeArray = new NativeArray<PolygonGeometry>(recordsView.Length, allocator);
            // The copy lets the caller modify or dispose the result without touching the cached
            // data.
            recordsView.CopyTo(nativeArray.AsSpan());
            return nativeArray;
        }

        /// <summary>
        /// Returns an owned <see cref="NativeArray{T}"/> for the sprite's closed physics segments, including
        /// ordinary contour edges and boundary ghost data. The caller must Dispose after use.
        /// </summary>
        public static NativeArray<ChainSegmentGeometry> CreatePhysicsSegments(this Sprite sprite, Allocator allocator = Allocator.Temp)
        {
            var recordsView = PhysicsSpriteCache.GetSegments(sprite);
            // No sprite or no segments gives an uncreated default array rather than a zero-length
            // allocation.
            if (recordsView.Length == 0)
                return default;

            var nativeArray = new NativeArray<ChainSegmentGeometry>(recordsView.Length, allocator);
            recordsView.CopyTo(nativeArray.AsSpan());
            return nativeArray;
        }

        /// <summary>
        /// Drops this sprite's physics geometry caches so it is rebuilt on next use, and notifies physics
        /// areas using this sprite. Call after changing the sprite's shape data, since the cache alone
        /// does not know when the underlying geometry changed.
        /// </summary>
        public static void InvalidatePhysicsGeometry(this Sprite sprite) => PhysicsSpriteCache.Invalidate(sprite);

        /// <summary>
        /// The null-conditional call makes raising with no subscribers do nothing.
        /// </summary>
        internal static void RaiseGeometryChanged(Sprite sprite) => physicsGeometryChanged?.Invoke(sprite);
    }
}
