/*
 * Turns an ordered list of CompositeLayer values into shapes on a body. GenerateShapes either
 * creates one shape per layer directly (Compound) or feeds every layer into a temporary
 * PhysicsComposer and lets PhysicsComposerOutput.Compose produce polygons or segments. Pose layers
 * pull in shapes from the areas in m_AttachedAreas whose resolved pose matches. Pose layers enter
 * only through AddPoseLayer or ClaimPose, which record those areas and claim the pose;
 * CompositeGeometry's public editors accept only geometry layers. Every build re-subscribes to the
 * poses and geometry assets in use, and their events lead to a rebuild, as layer edits do.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using Unity.U2D.Physics.Assets;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area that builds its shapes from an ordered list of geometry and pose layers.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Composite", 36)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaComposite : PhysicsArea
    {
        /// <summary>
        /// Indicates the kind of contribution a layer gives to the composite.
        /// </summary>
        public enum LayerKind
        {
            /// <summary>
            /// The layer contributes a span of geometry.
            /// </summary>
            Geometry = 0,

            /// <summary>
            /// The layer references a pose whose attached areas contribute their shapes.
            /// </summary>
            Pose
        }

        /// <summary>
        /// Defines how the composite should be constructed.
        /// </summary>
        [Serializable]
        public struct CompositeSettings
        {
            /// <summary>
            /// Shape output modes for composite generation.
            /// </summary>
            public enum OutputType : int
            {
                /// <summary>
                /// Each layer becomes its own shape, submitted together as a compound. This is best for
                /// regions whose parts have no relationship, such text, stars, speech balloons, UI and
                /// decorative collections.
                /// </summary>
                Compound = 0,
                /// <summary>
                /// The composite's layers are decomposed and fused into one or more simple polygons.
                /// </summary>
                Polygons = 1,
                /// <summary>
                /// The composite's layers are composed into segments.
                /// </summary>
                Segments = 2
            }

            /// <summary>
            /// Read directly by GenerateShapes. Compound skips the composer entirely; Polygons and
            /// Segments both run the composer and hand these settings to
            /// PhysicsComposerOutput.Compose.
            /// </summary>
            [SerializeField]
            internal OutputType m_Output;

            /// <summary>
            /// The Range attribute limits values chosen in the inspector only. The
            /// maxPolygonVertices setter stores whatever value it is given.
            /// </summary>
            [SerializeField, Range(3, 8)]
            [Tooltip("The maximum number of vertices in each convex polygon produced when decomposing the outline.")]
            internal int m_MaxPolygonVertices;

            /// <summary>
            /// Only matters on the composer path. In Compound output no decomposition happens, so
            /// this flag and the vertex limit have no effect there.
            /// </summary>
            [SerializeField]
            [Tooltip("Whether Delaunay tessellation is used when decomposing the outline into convex polygons; it is generally higher quality.")]
            internal bool m_UseDelaunay;

            /// <summary>
            /// The default composite settings — limited to 8 vertices with Delaunay tessellation enabled.
            /// </summary>
            public static CompositeSettings defaultSettings => new CompositeSettings
            {
                m_Output = OutputType.Compound,
                m_UseDelaunay = true,
                m_MaxPolygonVertices = 8
            };

            /// <summary>
            /// Which shape output the composite should produce.
            /// </summary>
            public OutputType output
            {
                readonly get => m_Output;
                set => m_Output = value;
            }

            /// <summary>
            /// Whether Delaunay tessellation is used when decomposing the outline into convex polygons.
            /// </summary>
            public bool useDelaunay
            {
                readonly get => m_UseDelaunay;
                set => m_UseDelaunay = value;
            }

            /// <summary>
            /// The maximum number of vertices in each convex polygon produced by decomposition.
            /// </summary>
            public int maxPolygonVertices
            {
                readonly get => m_MaxPolygonVertices;
                set => m_MaxPolygonVertices = value;
            }

            /// <summary>
            /// Copies the tessellation flag and vertex limit onto the composer. The output mode is
            /// not copied; GenerateShapes reads it itself to choose between the compound and
            /// composer paths.
            /// </summary>
            internal readonly void Apply(PhysicsComposer composer)
            {
                composer.useDelaunay = m_UseDelaunay;
                composer.maxPolygonVertices = m_MaxPolygonVertices;
            }
        }

        /// <summary>
        /// Holds the geometry of a composite — an ordered list of layers.
        /// </summary>
        [Serializable]
        public sealed class CompositeGeometry
        {
            /// <summary>
            /// Holds the same text as the name of the serialized list below, so renaming m_Layers
            /// requires changing this string as well.
            /// </summary>
            internal const string LayersFieldName = "m_Layers";

            /// <summary>
            /// Order is significant. A layer's index becomes its composer order, and when two
            /// enabled pose layers reference the same pose, only the earlier one contributes.
            /// </summary>
            [SerializeField]
            private List<CompositeLayer> m_Layers;

            /// <summary>
            /// Creates an empty composite geometry.
            /// </summary>
            public CompositeGeometry()
            {
                m_Layers = new List<CompositeLayer>();
            }

            /// <summary>
            /// Creates a composite geometry that initially contains the provided layers.
            /// </summary>
            /// <param name="layers">The layers to add.</param>
            public CompositeGeometry(IEnumerable<CompositeLayer> layers)
            {
                // The sequence is copied first and then each entry is validated. A Pose layer or a
                // non-composable geometry makes the constructor throw, so no instance with such a
                // layer is produced this way.
                m_Layers = new List<CompositeLayer>(layers);
                foreach (CompositeLayer layer in m_Layers)
                {
                    RequireGeometryLayer(layer);
                    RequireComposableGeometry(layer);
                }
            }

            /// <summary>
            /// The default composite geometry — an empty list of layers.
            /// </summary>
            public static CompositeGeometry defaultGeometry => new CompositeGeometry();

            /// <summary>
            /// The number of layers in this composite geometry.
            /// </summary>
            public int layerCount => m_Layers.Count;

            /// <summary>
            /// Provides access to the layers in this composite geometry by index.
            /// </summary>
            /// <param name="index">The index of the layer.</param>
            /// <returns>The layer at the given index.</returns>
            public CompositeLayer this[int index]
            {
                get => m_Layers[index];
                set
                {
                    // The kind and pose of the stored layer must stay the same; only the geometry,
                    // transform, settings and enabled state may change. Composability is then
                    // checked, which Pose layers skip.
                    RequireSamePose(m_Layers[index], value);
                    RequireComposableGeometry(value);
                    m_Layers[index] = value;
                }
            }

            /// <summary>
            /// Whether any layer in this composite geometry is valid.
            /// </summary>
            public bool isValid
            {
                get
                {
                    // Returns at the first valid layer, so an empty list reports false.
                    // CompositeLayer.isValid ignores the enabled flag, so a list whose valid
                    // layers are all disabled still reports true.
                    foreach (CompositeLayer layer in m_Layers)
                    {
                        if (layer.isValid)
                            return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Adds a geometry layer to the end of this composite geometry.
            /// </summary>
            /// <param name="layer">The layer to add.</param>
            public void Add(CompositeLayer layer)
            {
                // Rejecting Pose layers here means this public path can never add a pose without
                // it being claimed; pose layers come from PhysicsAreaComposite.AddPoseLayer
                // instead.
                RequireGeometryLayer(layer);
                RequireComposableGeometry(layer);
                m_Layers.Add(layer);
            }

            /// <summary>
            /// Inserts a geometry layer at the given index.
            /// </summary>
            /// <param name="index">The index at which to insert the layer.</param>
            /// <param name="layer">The layer to insert.</param>
            public void Insert(int index, CompositeLayer layer)
            {
                RequireGeometryLayer(layer);
                RequireComposableGeometry(layer);
                m_Layers.Insert(index, layer);
            }

            /// <summary>
            /// Removes the layer at the given index.
            /// </summary>
            /// <param name="index">The index of the layer to remove.</param>
            public void RemoveAt(int index)
            {
                // Removing here leaves any pose claim and attached-area records as they were.
                // PhysicsAreaComposite.RemoveLayer is the path that also releases the pose.
                m_Layers.RemoveAt(index);
            }

            /// <summary>
            /// Removes all layers from this composite geometry.
            /// </summary>
            public void Clear()
            {
                // Like RemoveAt, this drops pose layers without releasing their poses or scrubbing
                // their recorded areas.
                m_Layers.Clear();
            }

            /// <summary>
            /// Each layer's list index is passed as its composer order, so gaps appear where
            /// duplicate pose layers are skipped. Disabled layers are filtered inside
            /// CompositeLayer.AddToComposer rather than here.
            /// </summary>
            internal void AddLayers(PhysicsComposer composer, PhysicsAreaComposite composite)
            {
                for (int index = 0; index < m_Layers.Count; ++index)
                {
                    if (!PoseConsumedEarlier(index))
                        m_Layers[index].AddToComposer(composer, index, composite);
                }
            }

            /// <summary>
            /// Detects a repeated pose reference. For layers [Pose A enabled, Geometry, Pose A],
            /// index 2 returns true, so A's areas are added once, at order 0. If index 0 were
            /// disabled, index 2 would not count as consumed and would contribute at order 2.
            /// Whether the queried layer itself is enabled is left to the caller.
            /// </summary>
            internal bool PoseConsumedEarlier(int index)
            {
                CompositeLayer layer = m_Layers[index];
                // Geometry layers and pose layers with no pose are never treated as duplicates.
                if (layer.m_LayerKind != LayerKind.Pose || layer.m_Pose == null)
                    return false;

                for (int prior = 0; prior < index; ++prior)
                {
                    CompositeLayer priorLayer = m_Layers[prior];
                    // Only an enabled earlier layer consumes the pose, so disabling the first
                    // reference hands the pose to the next one.
                    if (priorLayer.enabled && priorLayer.m_LayerKind == LayerKind.Pose && priorLayer.m_Pose == layer.m_Pose)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Skips RequireGeometryLayer on purpose. The component's AddPoseLayer validates and
            /// claims the pose before calling this.
            /// </summary>
            internal void AddPoseLayer(CompositeLayer layer)
            {
                m_Layers.Add(layer);
            }

            /// <summary>
            /// Overwrites without RequireSamePose, which lets ClaimPose and ReleasePose change the
            /// pose stored on a Pose layer.
            /// </summary>
            internal void WriteLayer(int index, CompositeLayer layer)
            {
                m_Layers[index] = layer;
            }

            /// <summary>
            /// Unvalidated append. Its caller passes CompositeLayer.defaultLayer, a circle geometry
            /// layer.
            /// </summary>
            internal void AddGeometryLayer(CompositeLayer layer)
            {
                m_Layers.Add(layer);
            }

            /// <summary>
            /// Checks the public layerKind property; any kind other than Pose passes.
            /// </summary>
            private static void RequireGeometryLayer(CompositeLayer layer)
            {
                if (layer.layerKind == LayerKind.Pose)
                    throw new ArgumentException(
                        $"A {nameof(LayerKind.Pose)} layer must be created by {nameof(PhysicsAreaComposite)}.{nameof(AddPoseLayer)}, which claims the pose.",
                        nameof(layer));
            }

            /// <summary>
            /// Pose layers pass untouched. The first branch tests the C# reference, while the
            /// second uses Unity's overloaded inequality, so an asset reference that is set but
            /// destroyed passes both checks unvalidated.
            /// </summary>
            private static void RequireComposableGeometry(CompositeLayer layer)
            {
                if (layer.layerKind != LayerKind.Geometry)
                    return;

                if (layer.m_GeometryAsset is null)
                {
                    if (!CompositeLayer.IsComposableShapeType(layer.m_Geometry.shapeType))
                        throw new ArgumentException(
                            $"A {layer.m_Geometry.shapeType} shape cannot be composed; a composite builds filled shapes only.",
                            nameof(layer));
                }
                else if (layer.m_GeometryAsset != null && !layer.m_GeometryAsset.isComposable)
                {
                    throw new ArgumentException(
                        $"A {layer.m_GeometryAsset.GetType().Name} cannot be composed; a composite builds filled shapes only.",
                        nameof(layer));
                }
            }

            /// <summary>
            /// Both kind and pose must match. Two layers with no pose compare equal, so such layers
            /// can be replaced freely.
            /// </summary>
            private static void RequireSamePose(CompositeLayer existing, CompositeLayer replacement)
            {
                if (replacement.layerKind == existing.layerKind && replacement.pose == existing.pose)
                    return;

                throw new ArgumentException(
                    $"Cannot change a layer's {nameof(CompositeLayer.layerKind)} or pose; remove the layer and add the one you want.",
                    nameof(replacement));
            }
        }

        /// <summary>
        /// A layer of a composite — either a shape geometry or a reference to a pose whose areas contribute shapes.
        /// </summary>
        [Serializable]
        public struct CompositeLayer
        {
            /// <summary>
            /// Decides which fields are read. Geometry layers use m_Geometry or m_GeometryAsset
            /// with the scale; Pose layers use m_Pose and m_PoseOffset. Both kinds use
            /// m_Transformation and m_Enabled.
            /// </summary>
            [SerializeField]
            internal LayerKind m_LayerKind;

            [SerializeField]
            internal PhysicsShape.ShapeProxy m_Geometry;

            /// <summary>
            /// When this reference is set, m_Geometry is ignored, even if the asset cannot supply a
            /// proxy (see TryResolveGeometryProxy).
            /// </summary>
            [SerializeField]
            internal PhysicsGeometryBase m_GeometryAsset;

            [SerializeField]
            internal PhysicsPose m_Pose;

            /// <summary>
            /// Extra placement for a pose's areas. On the composer path it is multiplied on the
            /// left of the area's relative matrix; in Compound output it follows the layer
            /// transform.
            /// </summary>
            [SerializeField]
            internal Matrix4x4 m_PoseOffset;

            [SerializeField]
            internal Matrix4x4 m_PoseRefWorld;

            /// <summary>
            /// Its transform places the layer. Its scale and scaleRadius are applied separately, to
            /// the geometry itself, by TryScaleProxy before the transform is used.
            /// </summary>
            [SerializeField]
            internal PhysicsCompoundTransform m_Transformation;

            /// <summary>
            /// Operation, curve stride and winding are passed to the composer, and pose layers pass
            /// it to their areas. EmitCompound never reads it.
            /// </summary>
            [SerializeField]
            internal LayerSettings m_Composite;

            /// <summary>
            /// Stored inverted so that a zero-initialized layer counts as enabled.
            /// </summary>
            [SerializeField]
            internal bool m_Disabled;

            /// <summary>
            /// The default composite layer — a circle geometry layer with a standard identity transformation,
            /// and placement settings. A new layer has it's composition enabled by default.
            /// </summary>
            public static CompositeLayer defaultLayer => new CompositeLayer
            {
                m_LayerKind = LayerKind.Geometry,
                m_Geometry = new PhysicsShape.ShapeProxy(CircleGeometry.defaultGeometry),
                m_GeometryAsset = null,
                m_PoseOffset = Matrix4x4.identity,
                m_PoseRefWorld = Matrix4x4.identity,
                m_Transformation = PhysicsCompoundTransform.defaultValue,
                m_Composite = LayerSettings.defaultSettings,
                m_Disabled = false
            };

            /// <summary>
            /// Indicates the kind of contribution this layer gives to the composite.
            /// </summary>
            public LayerKind layerKind
            {
                readonly get => m_LayerKind;
                // Writes the kind without claiming or releasing a pose. CompositeGeometry's Add,
                // Insert and indexer reject the result if it is Pose or differs from the layer
                // being replaced.
                set
                {
                    m_LayerKind = value;
                }
            }

            /// <summary>
            /// The shape geometry of this layer.
            /// </summary>
            public PhysicsShape.ShapeProxy geometry
            {
                readonly get => m_Geometry;
                set => m_Geometry = value;
            }

            /// <summary>
            /// An optional geometry asset — when assigned, supplies this layer's geometry; otherwise
            /// <see cref="geometry"/> is used.
            /// </summary>
            public PhysicsGeometryBase geometryAsset
            {
                readonly get => m_GeometryAsset;
                set => m_GeometryAsset = value;
            }

            /// <summary>
            /// The pose this layer references.
            /// <para>When <see cref="layerKind"/> is
            /// <see cref="LayerKind.Pose"/> then the areas attached to this <see cref="PhysicsPose"/> provide the shapes.</para>
            /// </summary>
            public PhysicsPose pose => m_Pose;

            /// <summary>
            /// The local transformation defining how this layer is positioned and oriented with respect to the others.
            /// </summary>
            public PhysicsCompoundTransform transformation
            {
                readonly get => m_Transformation;
                set => m_Transformation = value;
            }

            /// <summary>
            /// The uniform scale applied to this layer's geometry — one value for
            /// both axes, so the shape keeps its proportion.
            /// </summary>
            public float scale
            {
                readonly get => m_Transformation.scale;
                set => m_Transformation.scale = value;
            }

            /// <summary>
            /// Whether <see cref="scale"/> also scales the layer's radius, not just its footprint.
            /// </summary>
            public bool scaleRadius
            {
                readonly get => m_Transformation.scaleRadius;
                set => m_Transformation.scaleRadius = value;
            }

            /// <summary>
            /// Determines how this layer composes with the other layers around it.
            /// </summary>
            public LayerSettings composite
            {
                readonly get => m_Composite;
                set => m_Composite = value;
            }

            /// <summary>
            /// Whether this layer is contributing to the composite geometry.
            /// Setting this to false effectively 'erases' this layer.
            /// </summary>
            public bool enabled
            {
                readonly get => !m_Disabled;
                set => m_Disabled = !value;
            }

            /// <summary>
            /// An unassigned asset falls back to the inline geometry. An assigned asset that is
            /// destroyed, or that cannot supply a proxy, makes this return false with a default
            /// proxy instead of falling back.
            /// </summary>
            internal readonly bool TryResolveGeometryProxy(out PhysicsShape.ShapeProxy proxy)
            {
                if (m_GeometryAsset is null)
                {
                    proxy = m_Geometry;
                    return true;
                }

                proxy = default;
                return m_GeometryAsset != null && m_GeometryAsset.TryGetShapeProxy(out proxy);
            }

            /// <summary>
            /// Indicates whether this CompositeLayer describes a valid shape geometry.
            /// </summary>
            public bool isValid
            {
                get
                {
                    bool valid;
                    switch(m_LayerKind)
                    {
                    case LayerKind.Geometry:
                        // Geometry must resolve, be valid, be a filled type and stay valid after
                        // scaling. A segment can pass the scaling step but still fails the
                        // filled-type test.
                        valid = TryResolveGeometryProxy(out var geo) 
                            && geo.isValid && IsComposableShapeType(geo.shapeType) 
                            && TryScaleProxy(geo, scale, scaleRadius, out _);
                        break;
                    case LayerKind.Pose:
                        // Only the pose's presence and compositeMode are checked here; the enabled
                        // flag and the pose's active state are not.
                        valid = m_Pose != null && m_Pose.compositeMode;
                        break;
                    default:
                        valid = false;
                        break;
                    }
                    return valid;
                }
            }

            /// <summary>
            /// Only the three filled types are composable; segments and chain segments are
            /// excluded.
            /// </summary>
            internal static bool IsComposableShapeType(PhysicsShape.ShapeType shapeType) => shapeType switch
            {
                PhysicsShape.ShapeType.Circle or PhysicsShape.ShapeType.Capsule or PhysicsShape.ShapeType.Polygon => true,
                _ => false
            };

            internal readonly void AddToComposer(PhysicsComposer composer, int order, PhysicsAreaComposite physicsAreaComposite)
            {
                // Every disabled layer is skipped before anything is resolved, whatever its kind.
                if (m_Disabled)
                    return;
                switch (m_LayerKind)
                {
                case LayerKind.Geometry:
                    // Scaling happens before the transform is applied, so a scale of 2 doubles the
                    // geometry about the layer's own origin before it is placed.
                    if (TryResolveGeometryProxy(out var proxy) 
                        && proxy.isValid 
                        && TryScaleProxy(proxy, scale, scaleRadius, out var scaled))
                        composer.AddLayer(scaled, m_Transformation.m_Transform, m_Composite.operation, order, m_Composite.curveStride, m_Composite.reverseWinding);
                    break;
                case LayerKind.Pose:
                    // A pose that is missing, not in composite mode or not active and enabled
                    // contributes nothing, and the layer adds no composer layer.
                    if (m_Pose == null || !m_Pose.compositeMode || !m_Pose.isActiveAndEnabled)
                        break;
                    {
                        // The list is owned by the composite, not the layer. Filtering on
                        // resolvedPose picks out only the areas under this layer's pose.
                        IReadOnlyList<PhysicsArea> attachedAreas = physicsAreaComposite.m_AttachedAreas;
                        if (attachedAreas != null)
                        {
                            for (int i = 0; i < attachedAreas.Count; i++)
                            {
                                PhysicsArea area = attachedAreas[i];
                                // Each area must belong to this pose, be active and enabled, be
                                // allowed to contribute, and have a relative matrix obtainable
                                // from the pose's world. Failing any test skips only that area.
                                if (area != null
                                    && area.resolvedPose == m_Pose
                                    && area.isActiveAndEnabled
                                    && area.canContributeToComposer
                                    && TryGetRelativeMatrix(m_Pose.transform, area.transform, m_Pose.resolvedWorld, out var relative))
                                {
                                    // Right-multiplies by the inverse of the pose's lossy X and Y
                                    // scale, with Z left at 1. A lossy scale of (2, 4) gives
                                    // Scale(0.5, 0.25, 1). A zero component produces an infinite
                                    // factor.
                                    Vector3 scale = m_Pose.transform.lossyScale;
                                    relative *= Matrix4x4.Scale(new Vector3(1f / scale.x, 1f / scale.y, 1f));
                                    // All areas under one pose share this layer's order, transform
                                    // and layer settings; only their placement matrices differ.
                                    area.AddToComposer(composer, m_PoseOffset * relative, m_Transformation.m_Transform, m_Composite, order);
                                }
                            }
                            break;
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException($"No composer contribution is implemented for {nameof(LayerKind)}.{m_LayerKind}.");
                }
            }
        }

        /// <summary>
        /// The inline layers. AddPoseLayer, AddGeometryLayer, RemoveLayer, SetLayer and the claim
        /// methods all edit this list, even when an asset is assigned.
        /// </summary>
        [SerializeField]
        internal CompositeGeometry m_Geometry = CompositeGeometry.defaultGeometry;

        [SerializeField]
        internal CompositeSettings m_Settings = CompositeSettings.defaultSettings;

        /// <summary>
        /// The inline geometry of this composite.
        /// </summary>
        public CompositeGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// The geometry asset, when this composite's geometry is stored in one.
        /// </summary>
        public PhysicsCompositeGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// The current value of <see cref="geometry"/> — the assigned asset's contents when one is in use,
        /// otherwise the composite's own inline geometry. This is what composition uses.
        /// </summary>
        public CompositeGeometry activeGeometry => PhysicsGeometry<CompositeGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        /// <summary>
        /// Passed with m_Geometry to PhysicsGeometry.Resolve by activeGeometry, which is the
        /// geometry GenerateShapes and ReferencesGeometryAsset read.
        /// </summary>
        [SerializeField]
        private PhysicsCompositeGeometry m_GeometryAsset;

        /// <summary>
        /// Defines how the composite geometry should be constructed.
        /// </summary>
        public CompositeSettings settings
        {
            get => m_Settings;
            set => m_Settings = value;
        }

        /// <summary>
        /// Adds a <see cref="LayerKind.Pose"/> layer referencing a <see cref="PhysicsPose"/>, and claims that pose
        /// exclusively for this composite.
        /// </summary>
        /// <param name="physicsPose">The pose to reference.</param>
        /// <returns>The index of the new layer.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="physicsPose"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="physicsPose"/> is already claimed by another
        /// composite, or is this PhysicsAreaComposite's own pose.</exception>
        public int AddPoseLayer(PhysicsPose physicsPose)
        {
            // Validation comes before any state changes. A pose already claimed by any composite,
            // including this one, is rejected, so this method cannot add the same pose twice.
            if (physicsPose == null)
                throw new ArgumentNullException(nameof(physicsPose));
            if (physicsPose == resolvedPose)
                throw new ArgumentException("Cannot add a Pose layer for this PhysicsAreaComposite's own pose.", nameof(physicsPose));
            if (physicsPose.composite != null)
                throw new ArgumentException($"'{physicsPose.name}' is already claimed by the {nameof(PhysicsAreaComposite)} on '{physicsPose.composite.name}'; remove that layer first.", nameof(physicsPose));

            CompositeLayer layer = CompositeLayer.defaultLayer;
            layer.m_LayerKind = LayerKind.Pose;
            layer.m_Pose = physicsPose;
            // Areas are recorded before the layer exists, so the build triggered by ApplyGeometry
            // already sees them.
            foreach (PhysicsArea area in physicsPose.areas)
                RecordAttachedArea(area);
            m_Geometry.AddPoseLayer(layer);
            physicsPose.SetComposite(this);
            ApplyGeometry();
            // New layers are always appended, so the returned index is the last one.
            return m_Geometry.layerCount - 1;
        }

        /// <summary>
        /// Adds a <see cref="LayerKind.Geometry"/> layer with default geometry and does not claim a pose.
        /// </summary>
        /// <returns>The index of the new layer.</returns>
        public int AddGeometryLayer()
        {
            // Appends a default circle geometry layer to the inline list and rebuilds.
            m_Geometry.AddGeometryLayer(CompositeLayer.defaultLayer);
            ApplyGeometry();
            return m_Geometry.layerCount - 1;
        }

        /// <summary>
        /// Removes the layer at the given index, releasing its pose if it has one.
        /// This may also effect re-indexing on all remaining layers.
        /// </summary>
        /// <param name="index">The index of the layer to remove.</param>
        public void RemoveLayer(int index)
        {
            // The layer is read before it is removed so that its pose is still known. Every later
            // layer shifts down one index, which also changes its composer order.
            CompositeLayer removed = m_Geometry[index];
            m_Geometry.RemoveAt(index);
            if (removed.m_LayerKind == LayerKind.Pose && removed.m_Pose != null)
            {
                // Recorded areas under the pose are scrubbed before the claim is released; then a
                // single rebuild follows.
                ScrubAttachedAreas(removed.m_Pose);
                removed.m_Pose.SetComposite(null);
            }
            ApplyGeometry();
        }

        /// <summary>
        /// Accesses the <see cref="CompositeLayer"/> at the given index.
        /// </summary>
        /// <param name="index">The index of the layer to get.</param>
        /// <returns>The <see cref="CompositeLayer"/> at the given index.</returns>
        public CompositeLayer GetLayer(int index)
        {
            return m_Geometry[index];
        }

        /// <summary>
        /// Sets the <see cref="CompositeLayer"/> at the given index.
        /// </summary>
        /// <param name="index">The index of the layer to set.</param>
        /// <param name="layer">The <see cref="CompositeLayer"/> to set.</param>
        /// <exception cref="ArgumentException">Thrown when the new layer has a different
        /// <see cref="CompositeLayer.layerKind"/> to the existing one, or a pose; use <see cref="RemoveLayer"/> and
        /// <see cref="AddGeometryLayer"/> or <see cref="AddPoseLayer"/> instead.</exception>
        public void SetLayer(int index, CompositeLayer layer)
        {
            // Enforces kind and pose equality before the indexer runs its own checks. The indexer
            // then also rejects a non-composable geometry.
            CompositeLayer existing = m_Geometry[index];
            if (layer.m_LayerKind != existing.m_LayerKind)
                throw new ArgumentException($"Cannot change a layer's {nameof(CompositeLayer.layerKind)}; remove the layer and add the kind you want.", nameof(layer));
            if (layer.m_Pose != existing.m_Pose)
                throw new ArgumentException($"Cannot change a layer's pose; remove the layer and add a new one for the pose you want.", nameof(layer));

            m_Geometry[index] = layer;
            ApplyGeometry();
        }

        /// <summary>
        /// Transfers ownership of the pose on a <see cref="LayerKind.Pose"/> layer to this composite, releasing whatever it previously referenced.
        /// </summary>
        internal void ClaimPose(int index, PhysicsPose physicsPose)
        {
            // This is a no-op for geometry layers or when the pose is unchanged. Passing null
            // releases the current pose without claiming another. The new pose's existing claim is
            // not checked here.
            CompositeLayer layer = m_Geometry[index];
            if (layer.m_LayerKind != LayerKind.Pose || layer.m_Pose == physicsPose)
                return;

            // ReleasePose writes back a modified copy of the struct and rebuilds, so the layer is
            // read again before the new pose is set. When a pose was released, this method
            // rebuilds twice.
            ReleasePose(index);
            layer = m_Geometry[index];
            layer.m_Pose = physicsPose;
            if (physicsPose != null)
            {
                foreach (PhysicsArea area in physicsPose.areas)
                    RecordAttachedArea(area);
            }
            m_Geometry.WriteLayer(index, layer);
            if (physicsPose != null)
                physicsPose.SetComposite(this);
            ApplyGeometry();
        }

        /// <summary>
        /// Clears the pose on the stored copy, scrubs that pose's recorded areas, writes the layer
        /// back, releases the claim, and then rebuilds.
        /// </summary>
        internal void ReleasePose(int index)
        {
            CompositeLayer layer = m_Geometry[index];
            if (layer.m_LayerKind != LayerKind.Pose || layer.m_Pose == null)
                return;

            PhysicsPose released = layer.m_Pose;
            layer.m_Pose = null;
            ScrubAttachedAreas(released);
            m_Geometry.WriteLayer(index, layer);
            released.SetComposite(null);
            ApplyGeometry();
        }

        /// <summary>
        /// Called by an attached area at attach time so this composite can wake on later changes to that area.
        /// Only does anything when the area is parented under a pose that one of this composite's pose layers references.
        /// </summary>
        internal void AttachArea(PhysicsArea area, PhysicsPose physicsPose)
        {
            // Areas under a pose that no layer references, whether enabled or not, are ignored and
            // cause no rebuild.
            if (!HasPoseLayer(physicsPose))
                return;

            RecordAttachedArea(area);
            Rebuild();
        }

        /// <summary>
        /// Called by an attached area when it detaches from this composite.
        /// </summary>
        internal void DetachArea(PhysicsArea area)
        {
            // A rebuild happens only when the area was actually recorded.
            if (m_AttachedAreas == null || !m_AttachedAreas.Remove(area))
                return;
            Rebuild();
        }

        /// <summary>
        /// The list is created lazily. Duplicates are skipped, so recording the same area again is
        /// harmless.
        /// </summary>
        private void RecordAttachedArea(PhysicsArea area)
        {
            if (m_AttachedAreas == null)
                m_AttachedAreas = new List<PhysicsArea>(1);
            if (!m_AttachedAreas.Contains(area))
                m_AttachedAreas.Add(area);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not skip entries. Entries that are null or
        /// destroyed are dropped along with those under the given pose.
        /// </summary>
        private void ScrubAttachedAreas(PhysicsPose physicsPose)
        {
            if (m_AttachedAreas == null)
                return;

            for (int i = m_AttachedAreas.Count - 1; i >= 0; --i)
            {
                PhysicsArea area = m_AttachedAreas[i];
                if (area == null || area.resolvedPose == physicsPose)
                    m_AttachedAreas.RemoveAt(i);
            }
        }

        /// <summary>
        /// Any reported change rebuilds, whichever area reports it.
        /// </summary>
        internal void AreaChanged(PhysicsArea area)
        {
            Rebuild();
        }

        /// <summary>
        /// Searches the inline list and counts disabled pose layers too.
        /// </summary>
        private bool HasPoseLayer(PhysicsPose physicsPose)
        {
            for (int i = 0; i < m_Geometry.layerCount; ++i)
            {
                CompositeLayer layer = m_Geometry[i];
                if (layer.m_LayerKind == LayerKind.Pose && layer.m_Pose == physicsPose)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Poses and assets subscribed during the last build, kept so UpdateWatchedPosesAndAssets can
        /// unsubscribe exactly those.
        /// </summary>
        private readonly List<PhysicsPose> m_WatchedPoses = new List<PhysicsPose>();
        private readonly List<PhysicsAssetBase> m_WatchedAssets = new List<PhysicsAssetBase>();
        /// <summary>
        /// Areas under this composite's claimed poses. Entries are added by AddPoseLayer, ClaimPose
        /// and AttachArea, and removed by DetachArea and ScrubAttachedAreas.
        /// </summary>
        private List<PhysicsArea> m_AttachedAreas;

        /// <summary>
        /// Cached delegates, created on first subscription, so that each unsubscription removes the
        /// same delegate instance that was added.
        /// </summary>
        private Action<PhysicsPose> m_OnWatchedPoseBodyChangedHandler;
        private Action m_OnWatchedPoseEnabledChangedHandler;
        private Action m_OnWatchedAssetChangedHandler;

        /// <summary>The composite geometry asset of this composite.</summary>
        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;

        /// <summary>
        /// Checks the base references first, then every geometry layer in activeGeometry. A Pose
        /// layer never matches.
        /// </summary>
        internal override bool ReferencesGeometryAsset(PhysicsAssetBase asset)
        {
            if (base.ReferencesGeometryAsset(asset))
                return true;
            CompositeGeometry geo = activeGeometry;
            if (geo == null)
                return false;
            for (int i = 0; i < geo.layerCount; ++i)
            {
                CompositeLayer layer = geo[i];
                if (layer.layerKind == LayerKind.Geometry && layer.geometryAsset == asset)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a <see cref="PhysicsTransform"/> into a <see cref="Matrix4x4"/> with its position and rotation
        /// and a unit scale.
        /// </summary>
        internal static Matrix4x4 ToMatrix(PhysicsTransform transform) =>
            Matrix4x4.TRS(
                new Vector3(transform.position.x, transform.position.y, 0),
                Quaternion.Euler(0, 0, transform.rotation.degrees),
                Vector3.one);

        /// <summary>
        /// Applies the matrix with radius scaling on. An unsupported type returns default, and the
        /// caller keeps a shape only when its isValid is true.
        /// </summary>
        private static PhysicsShape CreateShapeFromProxy(PhysicsBody body, PhysicsShape.ShapeProxy proxy, Matrix4x4 matrix, PhysicsShapeDefinition definition) => proxy.shapeType switch
        {
            PhysicsShape.ShapeType.Circle => CreateOrDefault(body, proxy.circleGeometry.Transform(matrix, true), definition),
            PhysicsShape.ShapeType.Capsule => CreateOrDefault(body, proxy.capsuleGeometry.Transform(matrix, true), definition),
            PhysicsShape.ShapeType.Polygon => CreateOrDefault(body, proxy.polygonGeometry.Transform(matrix, true), definition),
            _ => default
        };

        /// <summary>
        /// Geometry that became invalid once transformed creates no shape on the body.
        /// </summary>
        private static PhysicsShape CreateOrDefault(PhysicsBody body, CircleGeometry geo, PhysicsShapeDefinition definition)
        {
            return geo.isValid ? body.CreateShape(geo, definition) : default;
        }
        private static PhysicsShape CreateOrDefault(PhysicsBody body, CapsuleGeometry geo, PhysicsShapeDefinition definition)
        {
            return geo.isValid ? body.CreateShape(geo, definition) : default;
        }
        private static PhysicsShape CreateOrDefault(PhysicsBody body, PolygonGeometry geo, PhysicsShapeDefinition definition)
        {
            return geo.isValid ? body.CreateShape(geo, definition) : default;
        }

        /// <summary>
        /// A scale close to 1 returns the proxy untouched, for every shape type. Otherwise the
        /// geometry is scaled uniformly in X and Y: a scale of 2 uses Scale(2, 2, 1), and the
        /// radius grows only when scaleRadius is set.
        /// </summary>
        private static bool TryScaleProxy(PhysicsShape.ShapeProxy proxy, float scale, bool scaleRadius, out PhysicsShape.ShapeProxy scaled)
        {
            if (Mathf.Approximately(scale, 1f))
            {
                scaled = proxy;
                return true;
            }

            Matrix4x4 matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            switch (proxy.shapeType)
            {
            case PhysicsShape.ShapeType.Circle:
            {
                CircleGeometry geo = proxy.circleGeometry.Transform(matrix, scaleRadius);
                if (!geo.isValid)
                    break;
                scaled = new PhysicsShape.ShapeProxy(geo);
                return true;
            }
            case PhysicsShape.ShapeType.Capsule:
            {
                CapsuleGeometry geo = proxy.capsuleGeometry.Transform(matrix, scaleRadius);
                if (!geo.isValid)
                    break;
                scaled = new PhysicsShape.ShapeProxy(geo);
                return true;
            }
            case PhysicsShape.ShapeType.Polygon:
            {
                PolygonGeometry geo = proxy.polygonGeometry.Transform(matrix, scaleRadius);
                if (!geo.isValid)
                    break;
                scaled = new PhysicsShape.ShapeProxy(geo);
                return true;
            }
            case PhysicsShape.ShapeType.Segment:
            {
                // Segments take no radius flag, so only their endpoints scale.
                SegmentGeometry geo = proxy.segmentGeometry.Transform(matrix);
                if (!geo.isValid)
                    break;
                scaled = new PhysicsShape.ShapeProxy(geo);
                return true;
            }
            // Chain segments cannot be scaled here, so any scale other than about 1 makes this
            // return false.
            case PhysicsShape.ShapeType.ChainSegment:
                break;
            default:
                throw new NotImplementedException($"No proxy scaling is implemented for {nameof(PhysicsShape.ShapeType)}.{proxy.shapeType}.");
            }

            scaled = default;
            return false;
        }

        protected override void GenerateShapes(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition, Unity.Collections.NativeList<PhysicsShape> shapes)
        {
            // Counters are reset first, so an early return leaves both at zero.
            layerCount = 0;
            rejectedShapeCount = 0;
            CompositeGeometry geo = activeGeometry;

            // Subscriptions are refreshed before the validity test, so a composite that builds
            // nothing still rebuilds when a watched asset or pose changes.
            UpdateWatchedPosesAndAssets(geo);
            if (geo == null || !geo.isValid)
                return;

            if (m_Settings.output == CompositeSettings.OutputType.Compound)
            {
                // one shape per layer
                layerCount = EmitCompound(geo, body, relative, shapeDefinition, shapes);
                return;
            }

            // The temporary allocation lasts for this build only. The finally block destroys the
            // composer even if AddLayers or Compose throws.
            PhysicsComposer composer = PhysicsComposer.Create(Allocator.Temp);
            try
            {
                geo.AddLayers(composer, this);
                layerCount = composer.layerCount;
                // Passes a unit scale.
                rejectedShapeCount = PhysicsComposerOutput.Compose(composer, m_Settings, body, Vector2.one, relative, shapeDefinition, shapes);
            }
            finally
            {
                composer.Destroy();
            }
        }

        /// <summary>
        /// <see cref="CompositeSettings.OutputType.Compound"/> path — each enabled layer creates its own shapes
        /// directly on the body. Returns the number of layers that produced at least one shape.
        /// </summary>
        private int EmitCompound(CompositeGeometry geo, PhysicsBody body, Matrix4x4 relative,
            PhysicsShapeDefinition shapeDefinition, Unity.Collections.NativeList<PhysicsShape> shapes)
        {
            // The body's world is passed to TryGetRelativeMatrix for each pose area.
            PhysicsWorld world = body.world;
            int emitted = 0;

            for (int i = 0; i < geo.layerCount; ++i)
            {
                CompositeLayer layer = geo[i];
                // Disabled layers and repeated pose references are skipped, as on the composer
                // path.
                if (!layer.enabled || geo.PoseConsumedEarlier(i))
                    continue;
                // The parent matrix is applied before the layer transform. LayerSettings play no
                // part in this path.
                Matrix4x4 childMatrix = relative * ToMatrix(layer.transformation.transform);
                switch (layer.layerKind)
                {
                case LayerKind.Geometry:
                    if (!layer.TryResolveGeometryProxy(out var proxy) 
                        || !proxy.isValid
                        || !TryScaleProxy(proxy, layer.scale, layer.scaleRadius, out var scaled))
                        break;
                    PhysicsShape shape = CreateShapeFromProxy(body, scaled, childMatrix, shapeDefinition);
                    if (shape.isValid)
                    {
                        shapes.Add(shape);
                        ++emitted;
                    }
                    break;
                case LayerKind.Pose:
                    if (layer.pose == null || !layer.pose.compositeMode || !layer.pose.isActiveAndEnabled)
                        break;
                    // Unlike the composer path, the pose offset is applied after the layer's
                    // transform.
                    Matrix4x4 start = childMatrix * layer.m_PoseOffset;
                    // The shape count taken here lets a pose layer count as emitted when at least
                    // one of its areas added a shape.
                    int shapesBefore = shapes.Length;

                    IReadOnlyList<PhysicsArea> attachedAreas = m_AttachedAreas;
                    if (attachedAreas != null)
                    {
                        for (int a = 0; a < attachedAreas.Count; a++)
                        {
                            PhysicsArea area = attachedAreas[a];
                            if (area != null
                                && area.resolvedPose == layer.pose
                                && area.isActiveAndEnabled
                                && area.canContributeToComposer
                                && TryGetRelativeMatrix(layer.pose.transform, area.transform, world, out var relToTopLocal))
                            {
                                // The same inverse lossy-scale correction as
                                // CompositeLayer.AddToComposer uses; a zero component likewise
                                // yields an infinite factor.
                                Vector3 poseScale = layer.pose.transform.lossyScale;
                                relToTopLocal *= Matrix4x4.Scale(new Vector3(1f / poseScale.x, 1f / poseScale.y, 1f));
                                // Each area appends its own shapes to the shared list.
                                area.BuildNativeShapes(body, start * relToTopLocal, shapeDefinition, shapes);
                            }
                        }
                    }

                    if (shapes.Length > shapesBefore)
                        ++emitted;
                    break;
                default:
                    throw new NotImplementedException($"No layer contribution is implemented for {nameof(LayerKind)}.{layer.layerKind}.");
                }
            }

            return emitted;
        }

        /// <summary>
        /// Drops every earlier subscription, then subscribes afresh. It runs on each build, and
        /// with null on disable to unsubscribe only. Destroyed poses and assets are skipped when
        /// unsubscribing.
        /// </summary>
        private void UpdateWatchedPosesAndAssets(CompositeGeometry geo)
        {
            for (int i = 0; i < m_WatchedPoses.Count; ++i)
            {
                PhysicsPose pose = m_WatchedPoses[i];
                if (pose == null)
                    continue;

                pose.BodyCreated -= m_OnWatchedPoseBodyChangedHandler;
                pose.BodyDestroyed -= m_OnWatchedPoseBodyChangedHandler;
                pose.EnabledChanged -= m_OnWatchedPoseEnabledChangedHandler;
            }
            m_WatchedPoses.Clear();

            for (int i = 0; i < m_WatchedAssets.Count; ++i)
            {
                PhysicsAssetBase asset = m_WatchedAssets[i];
                if (asset != null)
                    asset.Changed -= m_OnWatchedAssetChangedHandler;
            }
            m_WatchedAssets.Clear();

            if (geo == null)
                return;

            // Watch each geometry asset once — a layer may share one — and each pose so a shape that appears or changes under it makes us rebuild.
            for (int i = 0; i < geo.layerCount; ++i)
            {
                CompositeLayer layer = geo[i];
                if (layer.layerKind == LayerKind.Geometry)
                {
                    PhysicsGeometryBase asset = layer.geometryAsset;
                    if (asset != null && !m_WatchedAssets.Contains(asset))
                    {
                        // Each asset is subscribed once, even if several layers share it.
                        asset.Changed += m_OnWatchedAssetChangedHandler ??= OnWatchedAssetChanged;
                        m_WatchedAssets.Add(asset);
                    }
                    continue;
                }

                // Poses are not deduplicated. A pose referenced by two layers is subscribed twice
                // and listed twice, so the unsubscribe loop removes both subscriptions. Disabled
                // pose layers are watched too.
                PhysicsPose pose = layer.pose;
                if (pose == null)
                    continue;

                pose.BodyCreated += m_OnWatchedPoseBodyChangedHandler ??= OnWatchedPoseBodyChanged;
                pose.BodyDestroyed += m_OnWatchedPoseBodyChangedHandler;
                pose.EnabledChanged += m_OnWatchedPoseEnabledChangedHandler ??= OnWatchedPoseEnabledChanged;
                m_WatchedPoses.Add(pose);
            }
        }

        /// <summary>
        /// Creation or destruction of a body under a watched pose rebuilds, whichever pose raised
        /// it.
        /// </summary>
        private void OnWatchedPoseBodyChanged(PhysicsPose changedPose)
        {
            Rebuild();
        }

        /// <summary>
        /// Toggling a watched pose's enabled state rebuilds, since an inactive pose contributes no
        /// shapes.
        /// </summary>
        private void OnWatchedPoseEnabledChanged()
        {
            Rebuild();
        }

        /// <summary>
        /// An edit to a watched geometry asset rebuilds so its new geometry is used.
        /// </summary>
        private void OnWatchedAssetChanged()
        {
            Rebuild();
        }

        /// <summary>
        /// Drops every pose and asset subscription; the next GenerateShapes subscribes again.
        /// </summary>
        protected override void OnAreaDisable()
        {
            UpdateWatchedPosesAndAssets(null);
        }

        /// <summary>
        /// Layers apply their own scaleRadius through TryScaleProxy, and a composite can emit
        /// several shapes.
        /// </summary>
        protected internal override bool usesScaleRadius => false;
        protected internal override bool producesSingleShape => false;

        /// <summary>
        /// A composite assembles its layers into one filled outline.
        /// So it can take it's geometry from an asset.
        /// </summary>
        protected internal override bool supportsGeometryEditing => true;

        /// <summary>
        /// A composite does not contribute to another composite's composer.
        /// </summary>
        protected internal override bool canContributeToComposer => false;

        /// <summary>
        /// How many layers the most recent build actually composed — zero on a failed or skipped build.
        /// </summary>
        public int layerCount { get; private set; }

        /// <summary>
        /// How many shapes the most recent build produced but could not fit.
        /// </summary>
        public int rejectedShapeCount { get; private set; }
    }
}
