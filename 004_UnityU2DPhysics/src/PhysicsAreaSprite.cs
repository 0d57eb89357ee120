/*
 * Builds a contour-based physics area from a sprite's physics outlines. The sprite comes either
 * from the SpriteRenderer on the same GameObject or from an assigned sprite. Polygons and segments
 * are copied out of the shared sprite cache into new native arrays, then mirrored by the resolved
 * flip flags so the shape matches the rendered sprite. While enabled, the component listens to the
 * global sprite-geometry event; in Auto mode it also registers a sprite-change callback on its
 * SpriteRenderer. ReconcileSpriteCallback keeps that registration in step with the current
 * settings, and every refresh ends in the base ApplyGeometry.
 */
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Defines a physics area by loading the physics shape contour data from a sprite.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Sprite", 36)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaSprite : PhysicsAreaContourBase
    {
        public enum SpriteSourceType
        {
            SpriteRenderer,
            Custom
        }

        public enum SpriteRendererUpdateType
        {
            Off,
            Auto,
        }

        /// <summary>
        /// Renderer that currently holds this component's sprite-change callback, or null when no
        /// callback is registered.
        /// </summary>
        SpriteRenderer m_RegisteredRenderer;
        /// <summary>
        /// Both handlers are created lazily and then kept, so the same delegate instance is passed
        /// to subscribe and unsubscribe.
        /// </summary>
        Action<Sprite> m_OnSpriteGeometryChangedHandler;
        UnityAction<SpriteRenderer> m_OnSpriteRendererChangedHandler;

        [SerializeField]
        internal SpriteSourceType m_SpriteSource = SpriteSourceType.SpriteRenderer;
        [SerializeField]
        internal SpriteRendererUpdateType m_SpriteRendererUpdate = SpriteRendererUpdateType.Auto;
        [SerializeField]
        internal Sprite m_Sprite;
        [SerializeField]
        internal bool m_FlipX;
        [SerializeField]
        internal bool m_FlipY;

        /// <summary>
        /// Determines where the physics shape is loaded from: SpriteRenderer
        /// or custom <see cref="sprite"/>.
        /// </summary>
        public SpriteSourceType spriteSource
        {
            get => m_SpriteSource;
            set => m_SpriteSource = value;
        }

        /// <summary>
        /// Determines whether an enabled SpriteRenderer application should register for automatic
        /// sprite change callbacks.
        /// </summary>
        public SpriteRendererUpdateType spriteRendererUpdate
        {
            get => m_SpriteRendererUpdate;
            set
            {
                // The update mode may be changed only while the source is SpriteRenderer, as
                // enforced by PhysicsSourceGuard.Require.
                PhysicsSourceGuard.Require(
                    spriteSource == SpriteSourceType.SpriteRenderer,
                    nameof(spriteRendererUpdate), nameof(spriteSource), nameof(SpriteSourceType.SpriteRenderer));

                m_SpriteRendererUpdate = value;
                // Reconciled at once, so switching to Off drops any renderer callback and
                // switching to Auto adds one when the component is active and a SpriteRenderer
                // exists.
                ReconcileSpriteCallback();
            }
        }

        /// <summary>
        /// Sprite<see cref="UnityEngine.Sprite"/> from which the physics shape will be loaded.
        /// </summary>
        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                // Clearing to null is allowed in any source mode; only a non-null sprite requires
                // the Custom source.
                if (value != null)
                {
                    PhysicsSourceGuard.Require(
                        spriteSource == SpriteSourceType.Custom,
                        nameof(sprite), nameof(spriteSource), nameof(SpriteSourceType.Custom));
                }

                m_Sprite = value;
            }
        }

        /// <summary>
        /// Flip physics shape on X axis.
        /// </summary>
        public bool flipX
        {
            get => m_FlipX;
            set
            {
                // Flip flags are writable only in Custom mode, because in SpriteRenderer mode
                // ResolveFlip overwrites the serialized values with the renderer's flags.
                PhysicsSourceGuard.Require(
                    spriteSource == SpriteSourceType.Custom,
                    nameof(flipX), nameof(spriteSource), nameof(SpriteSourceType.Custom));
                m_FlipX = value;
            }
        }

        /// <summary>
        /// Flip physics shape on Y axis.
        /// </summary>
        public bool flipY
        {
            get => m_FlipY;
            set
            {
                PhysicsSourceGuard.Require(
                    spriteSource == SpriteSourceType.Custom,
                    nameof(flipY), nameof(spriteSource), nameof(SpriteSourceType.Custom));
                m_FlipY = value;
            }
        }

        /// <summary>
        /// Refreshes the geometry when animation-driven property changes are applied.
        /// </summary>
        void OnDidApplyAnimationProperties() => ApplyGeometry();

        /// <summary>
        /// Re-syncs sprite-change subscriptions with current flags and refreshes geometry from the resolved source.
        /// </summary>
        public override void ApplyGeometry()
        {
            // Reconciled first, so the renderer callback matches the current source and update
            // mode before the geometry is rebuilt.
            ReconcileSpriteCallback();
            base.ApplyGeometry();
        }

        protected override void OnAreaEnable()
        {
            ReconcileSpriteCallback();
            // The ??= reuses the handler created on first enable, so the -= in OnAreaDisable
            // removes the same delegate.
            PhysicsSpriteExtensions.physicsGeometryChanged += m_OnSpriteGeometryChangedHandler ??= OnSpriteGeometryChanged;
        }

        protected override void OnAreaDisable()
        {
            UnregisterSpriteCallback();
            PhysicsSpriteExtensions.physicsGeometryChanged -= m_OnSpriteGeometryChangedHandler;
        }

        // Called by the registered SpriteRenderer when its sprite changes.
        void OnSpriteRendererChanged(SpriteRenderer renderer)
        {
            ApplyGeometry();
        }

        // Refreshes when the cached geometry of the resolved sprite is invalidated.
        void OnSpriteGeometryChanged(Sprite changedSprite)
        {
            // Only the sprite this component currently resolves triggers a refresh; invalidations
            // of other sprites are ignored.
            if (changedSprite == ResolveSprite())
                ApplyGeometry();
        }

        /// <summary>
        /// False while the component is disabled, so reconciling during disable or inactivity
        /// resolves to no registration at all.
        /// </summary>
        bool followsSpriteRenderer => isActiveAndEnabled && spriteSource == SpriteSourceType.SpriteRenderer
            && spriteRendererUpdate == SpriteRendererUpdateType.Auto;

        void ReconcileSpriteCallback()
        {
            // The wanted renderer is null when the component should not follow one or has no
            // SpriteRenderer; for example, switching to Custom makes it null and removes the
            // existing registration.
            var renderer = followsSpriteRenderer && TryGetComponent<SpriteRenderer>(out var candidate) ? candidate : null;
            // Already registered on the wanted renderer, or on none when none is wanted, so the
            // call returns without registering twice.
            if (m_RegisteredRenderer == renderer)
                return;

            UnregisterSpriteCallback();
            if (renderer != null)
            {
                renderer.RegisterSpriteChangeCallback(m_OnSpriteRendererChangedHandler ??= OnSpriteRendererChanged);
                m_RegisteredRenderer = renderer;
            }
        }

        void UnregisterSpriteCallback()
        {
            if (m_RegisteredRenderer == null)
                return;

            m_RegisteredRenderer.UnregisterSpriteChangeCallback(m_OnSpriteRendererChangedHandler);
            m_RegisteredRenderer = null;
        }

        /// <summary>
        /// A null sprite yields a null group from the cache.
        /// </summary>
        protected override ContourGroupGeometry ResolveContourGroup() => PhysicsSpriteCache.GetContourGroup(ResolveSprite());

        protected override NativeArray<PolygonGeometry> GetIdentityPolygons(Allocator allocator)
        {
            // The cached span is shared by every user of this sprite and settings, so it is copied
            // into a new array before being mirrored in place.
            var polygons = PhysicsSpriteCache.GetPolygons(ResolveSprite(), m_MaxPolygonVertices, m_UseDelaunay, out var rejectedShapeCount);
            // Stores the count of contours that were rejected when the cache built hulls for this
            // sprite and these settings.
            this.rejectedShapeCount = rejectedShapeCount;
            // No sprite or no usable contours returns an uncreated default array rather than a
            // zero-length allocation.
            if (polygons.Length == 0)
                return default;

            var nativePolygons = new NativeArray<PolygonGeometry>(polygons.Length, allocator);
            polygons.CopyTo(nativePolygons.AsSpan());

            ResolveFlip(out var flipX, out var flipY);
            MirrorPolygons(nativePolygons, flipX, flipY);
            return nativePolygons;
        }

        protected override NativeArray<ChainSegmentGeometry> GetIdentitySegments(Allocator allocator)
        {
            // Segment creation reports no rejections, so the count is reset rather than left over
            // from an earlier polygon build.
            rejectedShapeCount = 0;
            var source = ResolveSprite();
            // CreatePhysicsSegments already returns a copy owned by the caller, so mirroring it
            // leaves the cache untouched; a null sprite gives an uncreated array.
            var segments = source.CreatePhysicsSegments(allocator);
            if (!segments.IsCreated)
                return default;

            ResolveFlip(out var flipX, out var flipY);
            MirrorSegments(segments, flipX, flipY);
            return segments;
        }

        internal Sprite ResolveSprite()
        {
            switch (spriteSource)
            {
                case SpriteSourceType.SpriteRenderer:

                    // SpriteRenderer mode without a SpriteRenderer component resolves to no
                    // sprite, as does any enum value not handled below.
                    if (!TryGetComponent(out SpriteRenderer spriteRenderer))
                        return null;

                    return spriteRenderer.sprite;
                case SpriteSourceType.Custom:
                    return sprite;
            }

            return null;
        }

        internal void ResolveFlip(out bool resolvedFlipX, out bool resolvedFlipY)
        {
            switch (spriteSource)
            {
                case SpriteSourceType.SpriteRenderer:
                    // Copies the renderer's flags into the serialized fields directly, bypassing
                    // the Custom-only setters, so the stored values follow the renderer.
                    if (TryGetComponent(out SpriteRenderer spriteRenderer))
                    {
                        m_FlipX = spriteRenderer.flipX;
                        m_FlipY = spriteRenderer.flipY;
                        resolvedFlipX = m_FlipX;
                        resolvedFlipY = m_FlipY;
                        return;
                    }
                    break;
                case SpriteSourceType.Custom:
                    resolvedFlipX = flipX;
                    resolvedFlipY = flipY;
                    return;
            }

            // Reached only in SpriteRenderer mode without a renderer, or with an unhandled source
            // value; both mean no flip.
            resolvedFlipX = false;
            resolvedFlipY = false;
        }

        static void MirrorPolygons(NativeArray<PolygonGeometry> polygons, bool flipX, bool flipY)
        {
            if (!flipX && !flipY)
                return;

            // Mirroring one axis flips the winding, while mirroring both is a 180-degree rotation
            // that keeps it. For example, flipX alone gives reverse true, and flipX with flipY
            // gives false.
            var reverse = flipX ^ flipY;
            for (int i = 0; i < polygons.Length; ++i)
                polygons[i] = MirrorPolygon(polygons[i], flipX, flipY, reverse);
        }

        // Mirroring on a single axis reverses the winding, so the vertex order is reversed
        // to keep the polygon's original winding.
        static PolygonGeometry MirrorPolygon(PolygonGeometry polygon, bool flipX, bool flipY, bool reverse)
        {
            var count = polygon.count;
            var source = polygon.AsReadOnlySpan();
            // Scratch buffer on the stack, sized by this polygon's vertex count.
            Span<Vector2> mirrored = stackalloc Vector2[count];
            for (var index = 0; index < count; ++index)
                mirrored[reverse ? count - 1 - index : index] = Mirror(source[index], flipX, flipY);

            // Rebuilt through Create with the original radius, so only the vertices change.
            return PolygonGeometry.Create(mirrored, polygon.radius);
        }

        static void MirrorSegments(NativeArray<ChainSegmentGeometry> segments, bool flipX, bool flipY)
        {
            if (!flipX && !flipY)
                return;

            var reverse = flipX ^ flipY;
            for (int i = 0; i < segments.Length; ++i)
                segments[i] = MirrorSegment(segments[i], flipX, flipY, reverse);

            // Reversing each segment alone would break the chain order, so the array is reversed
            // too and consecutive segments still join end to start.
            if (reverse)
            {
                for (int left = 0, right = segments.Length - 1; left < right; ++left, --right)
                {
                    (segments[left], segments[right]) = (segments[right], segments[left]);
                }
            }
        }

        static ChainSegmentGeometry MirrorSegment(ChainSegmentGeometry segment, bool flipX, bool flipY, bool reverse)
        {
            var geometry = segment.segment;
            var point1 = Mirror(geometry.point1, flipX, flipY);
            var point2 = Mirror(geometry.point2, flipX, flipY);
            var ghost1 = Mirror(segment.ghost1, flipX, flipY);
            var ghost2 = Mirror(segment.ghost2, flipX, flipY);
            // When reversing, the ghosts swap along with the endpoints, so each ghost stays on the
            // same end of the segment.
            return reverse
                ? new ChainSegmentGeometry(SegmentGeometry.Create(point2, point1), ghost2, ghost1)
                : new ChainSegmentGeometry(SegmentGeometry.Create(point1, point2), ghost1, ghost2);
        }

        /// <summary>
        /// Negates the selected components; for example, (2, 3) with only flipX becomes (-2, 3).
        /// </summary>
        static Vector2 Mirror(Vector2 value, bool flipX, bool flipY)
        {
            if (flipX)
                value.x = -value.x;
            if (flipY)
                value.y = -value.y;
            return value;
        }
    }
}
