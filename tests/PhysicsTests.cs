/*
 * Drives the 2D physics components through the engine loop and checks what they build in the
 * low-level world: registered types, simulation worlds, poses that tie a GameObject to a body,
 * areas that turn geometry into shapes, and constraints that join two poses with a joint.
 * Components are added to an inactive object and woken after their fields are set, so each builds
 * its body, shapes or joint once with the test's values. The three test classes share one
 * collection with parallel runs disabled. PhysicsConstraintTests reuses the Add helpers of
 * PhysicsTests, and area and constraint tests deactivate or destroy their own objects at the end
 * of each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;
using Xunit;

// The engine's physics tables are static, so the part-004 tests run one at a time.
[CollectionDefinition("Physics", DisableParallelization = true)]
public class PhysicsCollection {}

/// <summary>
/// Single-pose and world tests; its Add overloads are also used by the constraint tests.
/// </summary>
[Collection("Physics")]
public class PhysicsTests
{
    // A scene's component: added with its object inactive and woken once its fields are set.
    internal static T Add<T>(GameObject go, Action<T> setFields) where T : Component
    {
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setFields?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// The object is placed before the component is added, so the component wakes already at its
    /// position.
    /// </summary>
    internal static T Add<T>(Vector3 position, Action<T> setFields = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        return Add(go, setFields);
    }

    /// <summary>
    /// Builds a world asset from the default world definition with only the transform plane
    /// changed; the definition is its own asset, so tests can edit it and call NotifyChanged.
    /// </summary>
    static PhysicsSimulationWorld WorldAsset(PhysicsWorld.TransformPlane plane = PhysicsWorld.TransformPlane.XY)
    {
        var definition = ScriptableObject.CreateInstance<PhysicsSimulationDefinition>();
        definition.value = PhysicsWorldDefinition.defaultDefinition;
        definition.value.transformPlane = plane;
        var asset = ScriptableObject.CreateInstance<PhysicsSimulationWorld>();
        asset.definition = definition;
        return asset;
    }

    /// <summary>
    /// With no world the pose keeps its default source, which resolves to the default world; with
    /// one it is switched to that simulation world asset.
    /// </summary>
    static PhysicsPose Pose(Vector3 position, PhysicsBody.BodyType type, PhysicsSimulationWorld world = null) => Add<PhysicsPose>(position, p =>
    {
        p.m_Definition.type = type;
        if (world == null) return;
        p.m_Source = PhysicsWorldProvider.SimulationSource.SimulationWorld;
        p.m_SimulationWorld = world;
    });

    [Fact]
    public void RegisterGivesEachTypeAKeyAndAnInstanceByKey()
    {
        // Invokes the non-public static registration method by reflection; keys are dotted names
        // with each dot written as a double underscore, and CreateInstance maps such a key back to
        // a new object of that type.
        typeof(PhysicsPose).Assembly.GetType("Unity__U2D__Physics__SFR").GetMethod("RegisterLifecycleMethod", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        Assert.Contains("Unity__U2D__Physics____Unity__U2D__Physics__PhysicsPose", TypeManagerV2.RegisteredKeys);
        Assert.IsType<PhysicsCircleGeometry>(TypeManagerV2.CreateInstance("Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsCircleGeometry"));
    }

    [Fact]
    public void SimulationOwnsItsWorldWhileEnabled()
    {
        // The simulation makes its own non-default world from the asset and destroys it when
        // disabled, so the handle taken earlier is invalid afterwards.
        var simulation = Add<PhysicsSimulation>(Vector3.zero, s => s.m_SimulationWorld = WorldAsset());
        var world = simulation.world;
        Assert.True(world.isValid);
        Assert.False(world.isDefaultWorld);
        simulation.enabled = false;
        Assert.False(world.isValid);
    }

    [Fact]
    public void DynamicPoseFallsWithItsBodyWhileStaticStays()
    {
        // With Events as the callback source the pose raises onBodyUpdate, once per step here.
        var falling = Add<PhysicsPose>(new Vector3(0f, 5f, 0f), p => { p.m_Definition.type = PhysicsBody.BodyType.Dynamic; p.m_CallbackSource = PhysicsPose.CallbackSourceType.Events; });
        var ground = Pose(Vector3.zero, PhysicsBody.BodyType.Static);
        int updates = 0;
        falling.onBodyUpdate.AddListener(_ => updates++);
        // After three steps the dynamic body has fallen, its transform matches the body to four
        // decimals, the static ground has not moved, and three updates were heard.
        EngineLoop.Run(3);
        Assert.True(falling.transform.position.y < 5f);
        Assert.Equal(falling.body.transform.position.y, falling.transform.position.y, 4);
        Assert.Equal(0f, ground.transform.position.y);
        Assert.Equal(3, updates);

        // A moved transform is pushed to the body at the next step.
        ground.transform.position = new Vector3(2f, 0f, 0f);
        EngineLoop.Run(1);
        Assert.Equal(2f, ground.body.transform.position.x, 4);
        // Bodies live in static tables, so poses are destroyed before other tests run.
        UnityEngine.Object.Destroy(falling.gameObject);
        UnityEngine.Object.Destroy(ground.gameObject);
    }

    [Fact]
    public void ProviderFindsTheDefaultWorldOrItsSimulationWorldOnly()
    {
        var asset = WorldAsset();
        var defaultPose = Pose(Vector3.zero, PhysicsBody.BodyType.Static);
        // This pose has a world asset but no PhysicsSimulation, yet still ends up in a non-default
        // world.
        var unowned = Pose(Vector3.zero, PhysicsBody.BodyType.Static, asset);
        Assert.True(defaultPose.body.world.isDefaultWorld);
        // The pose itself takes ownership of its asset, so the registry makes the world.
        Assert.False(unowned.body.world.isDefaultWorld);
        var noAsset = Pose(Vector3.zero, PhysicsBody.BodyType.Static, null);
        // The simulation-world source with no asset leaves the pose without a valid body after
        // Apply, instead of falling back to the default world.
        noAsset.m_Source = PhysicsWorldProvider.SimulationSource.SimulationWorld;
        noAsset.Apply();
        Assert.False(noAsset.body.isValid);
        // A pose on the default world refuses a simulation world asset and throws.
        Assert.Throws<InvalidOperationException>(() => defaultPose.simulationWorld = asset);
        foreach (var pose in new[] { defaultPose, unowned, noAsset }) UnityEngine.Object.Destroy(pose.gameObject);
    }

    [Fact]
    public void PlaneChangeMovesOwnedTransformsAndBack()
    {
        // Invokes the corrector's non-public startup method by reflection so plane changes are
        // acted on during this test.
        typeof(PhysicsPose).Assembly.GetType("Unity.U2D.Physics.PhysicsTransformPlaneCorrector").GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var asset = WorldAsset();
        var pose = Pose(new Vector3(1f, 2f, 5f), PhysicsBody.BodyType.Static, asset);
        asset.definition.value.transformPlane = PhysicsWorld.TransformPlane.CarrierYZ;
        asset.definition.NotifyChanged();
        // Switching to CarrierYZ swaps x and z of the owned transform, so (1,2,5) becomes (5,2,1),
        // and switching back to XY restores it.
        Assert.Equal(new Vector3(5f, 2f, 1f), pose.transform.position);
        asset.definition.value.transformPlane = PhysicsWorld.TransformPlane.XY;
        asset.definition.NotifyChanged();
        Assert.Equal(new Vector3(1f, 2f, 5f), pose.transform.position);
        UnityEngine.Object.Destroy(pose.gameObject);
    }

    [Fact]
    public void ChangedDefinitionAssetIsAppliedToTheBody()
    {
        var definition = ScriptableObject.CreateInstance<PhysicsPoseDefinition>();
        definition.value = PhysicsBodyDefinition.defaultDefinition;
        // The pose reads its definition from the asset, so editing the asset and notifying updates
        // the live body with no Apply call.
        var pose = Add<PhysicsPose>(Vector3.zero, p => p.m_DefinitionAsset = definition);
        definition.value.type = PhysicsBody.BodyType.Dynamic;
        definition.NotifyChanged();
        Assert.Equal(PhysicsBody.BodyType.Dynamic, pose.body.definition.type);
        UnityEngine.Object.Destroy(pose.gameObject);
    }
}

// Each test builds its own objects on poses in the default world and deactivates them at the end,
// since worlds, bodies and shapes live in the stand-in's static tables.
[Collection("Physics")]
public class PhysicsAreaTests : IDisposable
{
    /// <summary>
    /// A 2×2 square centred on the origin, wound counter-clockwise.
    /// </summary>
    static readonly Vector2[] Square = { new(-1f, -1f), new(1f, -1f), new(1f, 1f), new(-1f, 1f) };
    /// <summary>
    /// Every object Area makes, deactivated in Dispose so its shapes leave the static tables.
    /// </summary>
    readonly List<GameObject> m_Objects = new();

    public void Dispose()
    {
        foreach (var go in m_Objects)
            go.SetActive(false);
    }

    // A scene's object: a pose with the area, woken once the fields are set.
    T Area<T>(Action<T> setFields, Vector3 position = default, PhysicsBody.BodyType type = PhysicsBody.BodyType.Static) where T : PhysicsArea
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        m_Objects.Add(go);
        go.SetActive(false);
        // Each area sits on its own object's pose, static unless another type is given.
        go.AddComponent<PhysicsPose>().m_Definition.type = type;
        var area = go.AddComponent<T>();
        setFields(area);
        go.SetActive(true);
        // One step after waking lets the area build its shapes before the test reads them.
        EngineLoop.Run(1);
        return area;
    }

    /// <summary>
    /// Placement of an area's geometry: position, rotation given in degrees, uniform scale, and
    /// whether the scale also applies to radii.
    /// </summary>
    static PhysicsCompoundTransform Placed(Vector2 position, float degrees, float scale, bool scaleRadius) => new PhysicsCompoundTransform
    {
        transform = new PhysicsTransform { position = position, rotation = PhysicsRotate.FromRadians(degrees * Mathf.Deg2Rad) },
        scale = scale,
        scaleRadius = scaleRadius,
    };

    /// <summary>
    /// Rounds to three decimals; adding 0f turns a rounded -0 into +0, so equality with literal
    /// zeros holds.
    /// </summary>
    static Vector2 Round(Vector2 v) => new Vector2(MathF.Round(v.x, 3) + 0f, MathF.Round(v.y, 3) + 0f);
    /// <summary>
    /// Polygon vertices of a shape, rounded so they compare exactly.
    /// </summary>
    static Vector2[] Vertices(PhysicsShape shape) => shape.polygonGeometry.AsReadOnlySpan().ToArray().Select(Round).ToArray();

    [Theory]
    [InlineData(true, 1f)]
    [InlineData(false, 0.5f)]
    public void PrimitiveAreas_PlaceTheirGeometryByTheirTransformation(bool scaleRadius, float radius)
    {
        var circle = Area<PhysicsAreaCircle>(a =>
        {
            a.m_Geometry = new CircleGeometry { radius = 0.5f };
            // The offset (1,0) puts the circle's centre there, and scale 2 doubles the radius 0.5
            // to 1 only when scaleRadius is set.
            a.m_Transformation = Placed(new Vector2(1f, 0f), 0f, 2f, scaleRadius);
        });
        var capsule = Area<PhysicsAreaPrimitive>(a =>
        {
            a.m_ShapeType = PhysicsShape.ShapeType.Capsule;
            a.m_CapsuleGeometry = new CapsuleGeometry { center1 = new Vector2(0f, -1f), center2 = new Vector2(0f, 1f), radius = 0.25f };
            // A 90° turn sends (0,-1) to (1,0) and (0,1) to (-1,0), as the assert expects.
            a.m_Transformation = Placed(Vector2.zero, 90f, 1f, true);
        });

        // Areas enumerate their shapes, so Assert.Single also checks that exactly one was built.
        var shape = Assert.Single(circle);
        Assert.Equal(PhysicsShape.ShapeType.Circle, shape.shapeType);
        Assert.Equal((new Vector2(1f, 0f), radius), (shape.circleGeometry.center, shape.circleGeometry.radius));
        var turned = Assert.Single(capsule).capsuleGeometry;
        Assert.Equal((new Vector2(1f, 0f), new Vector2(-1f, 0f)), (Round(turned.center1), Round(turned.center2)));
    }

    [Fact]
    public void AreaOnItsPosesObject_RebuildsWhenOnlyTheObjectIsScaled()
    {
        var circle = Area<PhysicsAreaCircle>(a => a.m_Geometry = new CircleGeometry { radius = 0.5f });
        // The area is on the pose's own object, so scaling that object alone triggers a rebuild:
        // radius 0.5 at scale 2 reads back as 1 after two steps.
        circle.transform.localScale = new Vector3(2f, 2f, 1f);
        EngineLoop.Run(2);
        Assert.Equal(1f, Assert.Single(circle).circleGeometry.radius, 3);
    }

    [Fact]
    public void PathArea_MakesOneChainSegmentPerEdge()
    {
        // Three vertices give two chain segments, and the assert expects them in reverse order:
        // (2,0) to (1,1), then (1,1) to (0,0).
        var path = Area<PhysicsAreaPath>(a => a.m_Geometry = new PathGeometry { vertices = new Vector2[] { new(0f, 0f), new(1f, 1f), new(2f, 0f) } });

        var segments = path.Select(s => s.chainSegmentGeometry.segment).ToArray();
        Assert.All(path, s => Assert.Equal(PhysicsShape.ShapeType.ChainSegment, s.shapeType));
        Assert.Equal(new[] { (new Vector2(2f, 0f), new Vector2(1f, 1f)), (new Vector2(1f, 1f), new Vector2(0f, 0f)) },
            segments.Select(s => (s.point1, s.point2)));
    }

    [Theory]
    [InlineData(PhysicsAreaContourBase.OutputType.Polygons, PhysicsShape.ShapeType.Polygon, 2)]
    [InlineData(PhysicsAreaContourBase.OutputType.Segments, PhysicsShape.ShapeType.ChainSegment, 6)]
    public void ContourArea_MakesPolygonsOrAChainPerItsOutputType(PhysicsAreaContourBase.OutputType output, PhysicsShape.ShapeType type, int count)
    {
        // The L of six vertices is concave, so as polygons it is split into two pieces, and as
        // segments it forms a closed chain of six edges.
        Vector2[] lShape = { new(0f, 0f), new(2f, 0f), new(2f, 1f), new(1f, 1f), new(1f, 2f), new(0f, 2f) };
        var contour = Area<PhysicsAreaContour>(a =>
        {
            a.m_Geometry = new ContourGroupGeometry(new[] { new ContourGeometry(lShape) });
            a.m_Output = output;
        });

        Assert.Equal(count, contour.shapeCount);
        Assert.All(contour, s => Assert.Equal(type, s.shapeType));
    }

    [Fact]
    public void SpriteArea_MakesTheOutline_AndRemakesItWhenTheSpriteChanges()
    {
        var square = new Sprite();
        square.physicsOutlines.Add(Square);
        var triangle = new Sprite();
        triangle.physicsOutlines.Add(new Vector2[] { new(0f, 0f), new(2f, 0f), new(0f, 2f) });
        SpriteRenderer renderer = null;
        // The renderer is added inside setFields, so the sprite is there when the area wakes.
        var area = Area<PhysicsAreaSprite>(a => (renderer = a.gameObject.AddComponent<SpriteRenderer>()).sprite = square);
        Assert.Equal(Square, Vertices(Assert.Single(area)));

        // Swapping the renderer's sprite rebuilds the shape without any step in between.
        renderer.sprite = triangle;
        Assert.Equal(new Vector2[] { new(0f, 0f), new(2f, 0f), new(0f, 2f) }, Vertices(Assert.Single(area)));

        triangle.physicsOutlines[0] = new Vector2[] { new(0f, 0f), new(3f, 0f), new(0f, 3f) };
        // After the outline is edited, InvalidatePhysicsGeometry makes the area rebuild to the
        // larger triangle.
        triangle.InvalidatePhysicsGeometry();
        Assert.Equal(new Vector2[] { new(0f, 0f), new(3f, 0f), new(0f, 3f) }, Vertices(Assert.Single(area)));
    }

    [Fact]
    public void SpriteCache_ReusesPerSpriteAndSettings_UntilInvalidated()
    {
        var sprite = new Sprite();
        sprite.physicsOutlines.Add(Square);
        var first = PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _);

        // Results are cached per sprite and settings: the same arguments give the same result, and
        // a different second argument gives a new one.
        Assert.True(first == PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _));
        Assert.False(first == PhysicsSpriteCache.GetPolygons(sprite, 3, true, out _));
        Sprite changed = null;
        Action<Sprite> handler = s => changed = s;
        // The handler is removed before the asserts, since the event is static and would outlive
        // the test.
        PhysicsSpriteExtensions.physicsGeometryChanged += handler;
        sprite.physicsOutlines[0] = new Vector2[] { new(0f, 0f), new(1f, 0f), new(0f, 1f) };
        // Invalidate raises physicsGeometryChanged with the sprite and drops its cached entry, so
        // the next call sees the three-vertex outline.
        PhysicsSpriteCache.Invalidate(sprite);
        PhysicsSpriteExtensions.physicsGeometryChanged -= handler;

        Assert.Same(sprite, changed);
        Assert.Equal(3, PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _)[0].count);
    }

    [Fact]
    public void CompositeArea_MergesOrSubtractsTwoOverlappingBoxes()
    {
        var composite = Area<PhysicsAreaComposite>(a =>
        {
            a.m_Settings.m_Output = PhysicsAreaComposite.CompositeSettings.OutputType.Polygons;
            // Squares at x 0 and 1 cover [-1,1] and [0,2], so their union spans x from -1 to 2.
            foreach (var x in new[] { 0f, 1f })
            {
                var layer = PhysicsAreaComposite.CompositeLayer.defaultLayer;
                layer.geometry = new PhysicsShape.ShapeProxy(PolygonGeometry.Create(Square, 0f));
                layer.transformation = Placed(new Vector2(x, 0f), 0f, 1f, true);
                a.m_Geometry.Add(layer);
            }
        });
        Assert.Equal(new Vector2[] { new(-1f, -1f), new(2f, -1f), new(2f, 1f), new(-1f, 1f) }, Vertices(Assert.Single(composite)));
        Assert.Equal(2, composite.layerCount);

        composite.m_Settings.m_Output = PhysicsAreaComposite.CompositeSettings.OutputType.Segments;
        // As segments the outline is one closed chain: each segment ends where the next begins,
        // wrapping from last to first, and the component-wise minimum of the start points is
        // (-1,-1).
        composite.ApplyGeometry();
        var chain = composite.Select(s => s.chainSegmentGeometry.segment).ToArray();
        Assert.All(chain, (s, i) => Assert.Equal(s.point2, chain[(i + 1) % chain.Length].point1));
        Assert.Equal(new Vector2(-1f, -1f), chain.Select(s => s.point1).Aggregate(Vector2.Min));

        // The second box cut from the first leaves the first box's left half.
        var cut = composite.m_Geometry[1];
        cut.m_Composite.m_Operation = PhysicsComposer.Operation.Subtract;
        // The edited layer is written back with WriteLayer before ApplyGeometry rebuilds; [-1,1]
        // minus [0,2] leaves x from -1 to 0.
        composite.m_Geometry.WriteLayer(1, cut);
        composite.m_Settings.m_Output = PhysicsAreaComposite.CompositeSettings.OutputType.Polygons;
        composite.ApplyGeometry();
        Assert.Equal(new Vector2[] { new(-1f, -1f), new(0f, -1f), new(0f, 1f), new(-1f, 1f) }, Vertices(Assert.Single(composite)));
    }

    [Fact]
    public void AreaShapes_CarryMaterialFilterAndLayer_AndGoOnDisable()
    {
        var material = ScriptableObject.CreateInstance<PhysicsSurfaceMaterial>();
        material.value = new PhysicsShape.SurfaceMaterial { friction = 0.2f, bounciness = 0.9f };
        var filter = ScriptableObject.CreateInstance<PhysicsContactFilter>();
        filter.value = new PhysicsShape.ContactFilter { categories = 4, contacts = 6 };
        var area = Area<PhysicsAreaCircle>(a => { a.m_MaterialAsset = material; a.m_ContactAsset = filter; });

        var shape = Assert.Single(area);
        Assert.Equal(material.value, shape.definition.surfaceMaterial);
        // Shapes take the material and contact filter from the assets; categories 4 and contacts 6
        // come back as unsigned 64-bit values.
        Assert.Equal((4ul, 6ul), (shape.definition.contactFilter.categories, shape.definition.contactFilter.contacts));
        material.value = new PhysicsShape.SurfaceMaterial { friction = 1f };
        // Notifying a change to the material asset reaches the area's existing shape by the next
        // step.
        material.NotifyChanged();
        EngineLoop.Run(1);
        Assert.Equal(1f, Assert.Single(area).definition.surfaceMaterial.friction);

        shape = area.First();
        // A shape handle taken before disabling goes invalid, and the area reports no shapes.
        area.enabled = false;
        Assert.False(shape.isValid);
        Assert.Equal(0, area.shapeCount);
    }

    /// <summary>
    /// Callback target that records contact begins and ends by the two areas' names.
    /// </summary>
    sealed class Listener : MonoBehaviour, PhysicsAreaCallbacks.IContactCallback
    {
        public readonly List<string> events = new();
        public void OnContactBegin2D(PhysicsAreaCallbacks.ContactBeginEvent e) => events.Add($"begin {e.areaA.name} {e.areaB.name}");
        public void OnContactEnd2D(PhysicsAreaCallbacks.ContactEndEvent e) => events.Add($"end {e.areaA.name} {e.areaB.name}");
    }

    [Fact]
    public void AreaEvents_ReachUnityEventsAndTheCallbackTarget_AsOneAreaFallsPastAnother()
    {
        var events = new List<string>();
        // Static box at the origin that reports contacts through its UnityEvents.
        Area<PhysicsAreaPolygon>(a =>
        {
            a.name = "Box";
            a.m_Geometry = PolygonGeometry.Create(Square, 0f);
            a.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
            a.onContactBegin.AddListener(e => events.Add($"begin {e.areaA.name} {e.areaB.name}"));
            a.onContactEnd.AddListener(e => events.Add($"end {e.areaA.name} {e.areaB.name}"));
        });
        // Static trigger circle below the box, at y -4, reporting visitors through its
        // UnityEvents.
        Area<PhysicsAreaCircle>(a =>
        {
            a.m_Definition.isTrigger = true;
            a.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
            a.onTriggerBegin.AddListener(e => events.Add($"trigger begin {e.visitorArea.name}"));
            a.onTriggerEnd.AddListener(e => events.Add($"trigger end {e.visitorArea.name}"));
        }, new Vector3(0f, -4f, 0f));
        Listener listener = null;
        // The dynamic ball starts at y 3 and reports contacts to its Listener as the callback
        // target.
        Area<PhysicsAreaCircle>(a => (a.name, a.m_CallbackTarget) = ("Ball", listener = a.gameObject.AddComponent<Listener>()), new Vector3(0f, 3f, 0f), PhysicsBody.BodyType.Dynamic);

        EngineLoop.Run(150);

        // The expected order is contact begin and end with the box, then trigger begin and end
        // with the circle below; the listener gets only the two contact events, with the box as
        // areaA.
        Assert.Equal(new[] { "begin Box Ball", "end Box Ball", "trigger begin Ball", "trigger end Ball" }, events);
        Assert.Equal(new[] { "begin Box Ball", "end Box Ball" }, listener.events);
    }
}

[Collection("Physics")]
public class PhysicsConstraintTests
{
    // A dynamic pose above a static one, as a scene holds them; objects made here are destroyed by Clear.
    readonly List<GameObject> m_Objects = new List<GameObject>();
    /// <summary>
    /// Anchor half a unit along x with no rotation, used by the asset tests.
    /// </summary>
    static readonly PhysicsTransform Offset = new PhysicsTransform { position = new Vector2(0.5f, 0f), rotation = PhysicsRotate.identity };

    /// <summary>
    /// Records each object so Clear can destroy it at the end of the test.
    /// </summary>
    GameObject Make(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        m_Objects.Add(go);
        return go;
    }

    (PhysicsPose a, PhysicsPose b) Poses() => (
        PhysicsTests.Add<PhysicsPose>(Make("A", new Vector3(0f, 4f, 0f)), p => p.m_Definition.type = PhysicsBody.BodyType.Dynamic),
        PhysicsTests.Add<PhysicsPose>(Make("B", Vector3.zero), p => p.m_Definition.type = PhysicsBody.BodyType.Static));

    // The constraint sits on a child of pose A, found there by its Auto source; pose B is set.
    T Join<T>(PhysicsPose a, PhysicsPose b, Action<T> setFields) where T : PhysicsConstraint
    {
        var go = Make(typeof(T).Name, a.transform.position);
        go.transform.SetParent(a.transform);
        // Pose B is set before setFields, so a test can still override it, as the null-pose test
        // does.
        return PhysicsTests.Add<T>(go, c => { c.m_PoseB = b; setFields(c); });
    }

    /// <summary>
    /// Wraps a definition value in its asset type for the definitionAsset tests.
    /// </summary>
    static TAsset Asset<TAsset, TValue>(TValue value) where TAsset : PhysicsAssetBase<TValue>
    {
        var asset = ScriptableObject.CreateInstance<TAsset>();
        asset.value = value;
        return asset;
    }

    void Clear() => m_Objects.ForEach(UnityEngine.Object.Destroy);

    [Fact]
    public void Distance_MakesDistanceJointWithItsLengthAndLimits()
    {
        var (a, b) = Poses();
        // Length 3 and maximum limit 5 reach the joint; body A comes from the parent pose and body
        // B from the set one.
        var joint = Join<PhysicsConstraintDistance>(a, b, c => { c.m_Definition.distance = 3f; c.m_Definition.maxDistanceLimit = 5f; }).GetJoint();
        Assert.Equal((a.body, b.body, 3f, 5f), (joint.bodyA, joint.bodyB, joint.distance, joint.definition.maxDistanceLimit));
        Clear();
    }

    [Fact]
    public void Fixed_MakesFixedJointWithItsAssetsAnchor()
    {
        var (a, b) = Poses();
        var definition = PhysicsFixedJointDefinition.defaultDefinition;
        // Only the anchor differs from the default definition, and the joint's localAnchorA must
        // show it.
        definition.localAnchorA = Offset;
        var joint = Join<PhysicsConstraintFixed>(a, b, c => c.definitionAsset = Asset<PhysicsConstraintFixedDefinition, PhysicsFixedJointDefinition>(definition)).GetJoint();
        Assert.Equal((a.body, b.body, Offset.position), (joint.definition.bodyA, joint.definition.bodyB, joint.localAnchorA.position));
        Clear();
    }

    [Fact]
    public void Hinge_MakesHingeJointWithItsLimitsAndAutoAnchorAtBodyA()
    {
        var (a, b) = Poses();
        // autoAnchorB puts B's anchor at body A's position in B's frame: A is at (0,4) and B is at
        // the origin, so the anchor is (0,4).
        var joint = Join<PhysicsConstraintHinge>(a, b, c => { c.m_Definition.autoAnchorB = true; c.m_Definition.lowerAngleLimit = -30f; c.m_Definition.upperAngleLimit = 60f; }).GetJoint();
        Assert.Equal((a.body, b.body, new Vector2(0f, 4f), -30f, 60f), (joint.bodyA, joint.bodyB, joint.localAnchorB.position, joint.definition.lowerAngleLimit, joint.definition.upperAngleLimit));
        Clear();
    }

    [Fact]
    public void Ignore_MakesIgnoreJointBetweenTheTwoBodies()
    {
        var (a, b) = Poses();
        var joint = Join<PhysicsConstraintIgnore>(a, b, c => { }).GetJoint();
        Assert.Equal((a.body, b.body), (joint.definition.bodyA, joint.definition.bodyB));
        Clear();
    }

    [Fact]
    public void Relative_MakesRelativeJointWithItsAssetsAnchor()
    {
        var (a, b) = Poses();
        var definition = PhysicsRelativeJointDefinition.defaultDefinition;
        definition.localAnchorB = Offset;
        var joint = Join<PhysicsConstraintRelative>(a, b, c => c.definitionAsset = Asset<PhysicsConstraintRelativeDefinition, PhysicsRelativeJointDefinition>(definition)).GetJoint();
        Assert.Equal((a.body, b.body, Offset.position), (joint.definition.bodyA, joint.definition.bodyB, joint.localAnchorB.position));
        Clear();
    }

    [Fact]
    public void Slider_WithCustomPoseA_MakesSliderJointWithItsLimits()
    {
        var (a, b) = Poses();
        var joint = PhysicsTests.Add<PhysicsConstraintSlider>(Make("Slider", Vector3.zero), c =>
        {
            // The Custom source takes pose A from the field instead of the hierarchy, so this
            // constraint's object has no parent.
            c.m_Source = PhysicsConstraint.PoseSource.Custom;
            c.m_PoseA = a;
            c.m_PoseB = b;
            (c.m_Definition.lowerTranslationLimit, c.m_Definition.upperTranslationLimit) = (-1f, 2f);
        }).GetJoint();
        Assert.Equal((a.body, b.body, -1f, 2f), (joint.bodyA, joint.bodyB, joint.definition.lowerTranslationLimit, joint.definition.upperTranslationLimit));
        Clear();
    }

    [Fact]
    public void Wheel_MakesWheelJointWithItsAssetsLimit()
    {
        var (a, b) = Poses();
        var definition = PhysicsWheelJointDefinition.defaultDefinition;
        definition.upperTranslationLimit = 0.25f;
        var joint = Join<PhysicsConstraintWheel>(a, b, c => c.definitionAsset = Asset<PhysicsConstraintWheelDefinition, PhysicsWheelJointDefinition>(definition)).GetJoint();
        Assert.Equal((a.body, b.body, 0.25f), (joint.definition.bodyA, joint.definition.bodyB, joint.definition.upperTranslationLimit));
        Clear();
    }

    [Fact]
    public void Joint_ExistsOnlyWhileBothBodiesDo_AndGoesOnDisable()
    {
        var (a, b) = Poses();
        var constraint = Join<PhysicsConstraintFixed>(a, b, c => c.m_PoseB = null);
        // Without pose B there is no joint; assigning it and calling Apply builds one.
        Assert.False(constraint.hasJoint);
        constraint.poseB = b;
        constraint.Apply();
        Assert.True(constraint.hasJoint);
        // Disabling pose B removes the joint, and enabling it again builds a joint against B's
        // body.
        b.enabled = false;
        Assert.False(constraint.hasJoint);
        b.enabled = true;
        Assert.Equal(b.body, constraint.joint.bodyB);
        var joint = constraint.joint;
        // Disabling the constraint destroys its joint, so the handle kept beforehand goes invalid.
        constraint.enabled = false;
        Assert.False(constraint.hasJoint || joint.isValid);
        Clear();
    }

    [Fact]
    public void ChangedSetting_RebuildsTheJoint_AndChangedAssetUpdatesIt()
    {
        var (a, b) = Poses();
        var asset = Asset<PhysicsConstraintHingeDefinition, PhysicsHingeJointDefinition>(PhysicsHingeJointDefinition.defaultDefinition);
        var hinge = Join<PhysicsConstraintHinge>(a, b, c => c.definitionAsset = asset);
        var slider = Join<PhysicsConstraintSlider>(a, b, c => { });
        var first = slider.joint;
        slider.m_Definition.upperTranslationLimit = 3f;
        // Changing the slider's own definition and calling Apply replaces the joint, leaving the
        // old handle invalid.
        slider.Apply();
        Assert.False(first.isValid);
        Assert.Equal(3f, slider.GetJoint().definition.upperTranslationLimit);
        first = hinge.joint;
        asset.value.upperAngleLimit = 90f;
        // Notifying a change to the hinge's asset updates its existing joint in place: the handle
        // stays the same and the limit becomes 90.
        asset.NotifyChanged();
        Assert.Equal((first, 90f), (hinge.joint, hinge.GetJoint().definition.upperAngleLimit));
        ((IPhysicsRebuildable)hinge).RebuildAfterUndo();
        // RebuildAfterUndo replaces the joint, so the earlier handle is invalid and a new joint
        // exists.
        Assert.True(hinge.hasJoint && !first.isValid);
        Clear();
    }

    /// <summary>
    /// Callback target that keeps each threshold event it receives.
    /// </summary>
    sealed class Receiver : MonoBehaviour, PhysicsConstraintCallbacks.IJointThresholdCallback
    {
        public readonly List<PhysicsConstraintCallbacks.JointThresholdEvent> events = new List<PhysicsConstraintCallbacks.JointThresholdEvent>();
        public void OnJointThreshold2D(PhysicsConstraintCallbacks.JointThresholdEvent thresholdEvent) => events.Add(thresholdEvent);
    }

    // The anchors start 4 apart, past the threshold of 1, so the first step reports it.
    [Theory]
    [InlineData(PhysicsConstraint.CallbackSourceType.Events, 1, 0)]
    [InlineData(PhysicsConstraint.CallbackSourceType.Constraint, 0, 1)]
    [InlineData(PhysicsConstraint.CallbackSourceType.Off, 0, 0)]
    public void PassedThreshold_RaisesTheEventOnTheRouteItsSourceSets(PhysicsConstraint.CallbackSourceType source, int unityEvents, int targetEvents)
    {
        var (a, b) = Poses();
        var receiver = Make("Receiver", Vector3.zero).AddComponent<Receiver>();
        var heard = new List<PhysicsConstraintCallbacks.JointThresholdEvent>();
        var constraint = Join<PhysicsConstraintFixed>(a, b, c =>
        {
            c.m_Definition.forceThreshold = 1f;
            // Events raises onJointThreshold, Constraint calls the target, and Off calls neither.
            c.m_CallbackSource = source;
            c.m_CallbackTarget = receiver;
            c.onJointThreshold.AddListener(heard.Add);
        });
        EngineLoop.FixedStep();
        Assert.Equal((unityEvents, targetEvents), (heard.Count, receiver.events.Count));
        // Whichever route fired, the event names this constraint and its joint.
        foreach (var e in heard.Count > 0 ? heard : receiver.events)
            Assert.Equal((constraint, constraint.joint), (e.constraint, e.thresholdEvent.joint));
        Clear();
    }
}
