// The areas' scene: each area sits on a GameObject with a PhysicsPose, its fields set as a scene
// would; the loop runs and the shapes each area made on its body (in body space) are printed, then
// the events two areas raise as one falls past the other.
using System;
using System.Linq;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

static partial class Program
{
    /// <summary>
    /// The span is copied to an array because LINQ cannot enumerate a ReadOnlySpan.
    /// </summary>
    static string Points(ReadOnlySpan<Vector2> points) => string.Join(" ", points.ToArray().Select(Format));

    /// <summary>
    /// Reads the geometry that matches the shape's type; types not listed fall back to the enum
    /// name alone.
    /// </summary>
    static string Describe(PhysicsShape shape) => shape.shapeType switch
    {
        PhysicsShape.ShapeType.Circle => $"Circle center {Format(shape.circleGeometry.center)} radius {shape.circleGeometry.radius:0.###}",
        PhysicsShape.ShapeType.Capsule => $"Capsule {Format(shape.capsuleGeometry.center1)} {Format(shape.capsuleGeometry.center2)} radius {shape.capsuleGeometry.radius:0.###}",
        PhysicsShape.ShapeType.Polygon => $"Polygon {Points(shape.polygonGeometry.AsReadOnlySpan())}",
        PhysicsShape.ShapeType.Segment => $"Segment {Format(shape.segmentGeometry.point1)} {Format(shape.segmentGeometry.point2)}",
        PhysicsShape.ShapeType.ChainSegment => $"ChainSegment {Format(shape.chainSegmentGeometry.segment.point1)} {Format(shape.chainSegmentGeometry.segment.point2)}",
        _ => shape.shapeType.ToString(),
    };

    static void Print(string title, PhysicsArea area)
    {
        Console.WriteLine($"{title}: {area.shapeCount} shape(s)");
        // An area enumerates its shapes directly, in the same count that shapeCount reports.
        foreach (var shape in area)
            Console.WriteLine($"  {Describe(shape)}");
    }

    // Puts an area on its own static pose at the origin, runs one frame and prints its shapes.
    static T Area<T>(string title, Action<T> setFields, PhysicsBody.BodyType type = PhysicsBody.BodyType.Static) where T : PhysicsArea
    {
        // The setFields callback runs as part of adding the component, before the single frame, so
        // the printed shapes come from the fields it set.
        var area = Add(Pose(title, Vector3.zero, type).gameObject, setFields);
        EngineLoop.Run(1);
        Print(title, area);
        return area;
    }

    /// <summary>
    /// Degrees are turned into radians for the rotation, 90 becoming about 1.571; scaleRadius is
    /// passed through unchanged, and the two scaled circle cases below differ only in it.
    /// </summary>
    static PhysicsCompoundTransform Placed(Vector2 position, float degrees, float scale, bool scaleRadius) => new PhysicsCompoundTransform
    {
        transform = new PhysicsTransform { position = position, rotation = PhysicsRotate.FromRadians(degrees * Mathf.Deg2Rad) },
        scale = scale,
        scaleRadius = scaleRadius,
    };

    /// <summary>
    /// Square runs counterclockwise with sides of 2 around the origin; LShape has six vertices with
    /// a concave corner at (1, 1).
    /// </summary>
    static readonly Vector2[] Square = { new(-1f, -1f), new(1f, -1f), new(1f, 1f), new(-1f, 1f) };
    static readonly Vector2[] LShape = { new(0f, 0f), new(2f, 0f), new(2f, 1f), new(1f, 1f), new(1f, 2f), new(0f, 2f) };

    static void RunAreas()
    {
        Console.WriteLine("-- Areas --");
        // Every area is kept so that all of them can be deactivated before the event scene, which
        // would otherwise share the world with them.
        var areas = new System.Collections.Generic.List<PhysicsArea>();

        // Primitive areas: each makes one shape from its geometry, placed by its transformation.
        areas.Add(Area<PhysicsAreaCircle>("Circle area", a => a.m_Geometry = new CircleGeometry { center = new Vector2(0f, 0f), radius = 0.5f }));
        areas.Add(Area<PhysicsAreaCircle>("Circle area moved, scale 2 with radius", a =>
        {
            a.m_Geometry = new CircleGeometry { radius = 0.5f };
            a.m_Transformation = Placed(new Vector2(1f, 0f), 0f, 2f, true);
        }));
        areas.Add(Area<PhysicsAreaCircle>("Circle area scale 2 without radius", a =>
        {
            a.m_Geometry = new CircleGeometry { radius = 0.5f };
            a.m_Transformation = Placed(Vector2.zero, 0f, 2f, false);
        }));
        areas.Add(Area<PhysicsAreaCapsule>("Capsule area turned 90", a =>
        {
            a.m_Geometry = new CapsuleGeometry { center1 = new Vector2(0f, -1f), center2 = new Vector2(0f, 1f), radius = 0.25f };
            a.m_Transformation = Placed(Vector2.zero, 90f, 1f, true);
        }));
        // A right triangle with legs of 1 and a corner radius of 0.
        areas.Add(Area<PhysicsAreaPolygon>("Polygon area", a => a.m_Geometry = PolygonGeometry.Create(new Vector2[] { new(0f, 0f), new(1f, 0f), new(0f, 1f) }, 0f)));
        areas.Add(Area<PhysicsAreaSegment>("Segment area", a => a.m_Geometry = SegmentGeometry.Create(new Vector2(-2f, 0f), new Vector2(2f, 0f))));
        // The generic primitive area takes its shape kind from m_ShapeType and reads the capsule
        // geometry field that matches it.
        areas.Add(Area<PhysicsAreaPrimitive>("Primitive area as capsule", a =>
        {
            a.m_ShapeType = PhysicsShape.ShapeType.Capsule;
            a.m_CapsuleGeometry = new CapsuleGeometry { center1 = new Vector2(-1f, 0f), center2 = new Vector2(1f, 0f), radius = 0.5f };
        }));

        // Path and contour areas: a path makes chain segments; a contour makes polygons or a chain.
        areas.Add(Area<PhysicsAreaPath>("Path area", a => a.m_Geometry = new PathGeometry { vertices = new Vector2[] { new(0f, 0f), new(1f, 1f), new(2f, 0f) } }));
        areas.Add(Area<PhysicsAreaContour>("Contour area, polygons", a => a.m_Geometry = new ContourGroupGeometry(new[] { new ContourGeometry(LShape) })));
        areas.Add(Area<PhysicsAreaContour>("Contour area, segments", a =>
        {
            a.m_Geometry = new ContourGroupGeometry(new[] { new ContourGeometry(Square) });
            a.m_Output = PhysicsAreaContourBase.OutputType.Segments;
        }));

        // Sprite area: the renderer's sprite outline, cached per sprite and settings.
        var sprite = new Sprite();
        sprite.physicsOutlines.Add(Square);
        var spriteObject = Pose("Sprite area", Vector3.zero, PhysicsBody.BodyType.Static).gameObject;
        var renderer = spriteObject.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        // The area is added after the renderer already has its sprite, so its first build can use
        // that sprite's outline.
        var spriteArea = Add<PhysicsAreaSprite>(spriteObject);
        EngineLoop.Run(1);
        Print("Sprite area", spriteArea);
        var cached = PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _);
        // Calls the cache twice with the same sprite and settings and compares the two results.
        Console.WriteLine($"Sprite cache reused: {cached == PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _)}");
        var triangle = new Sprite();
        triangle.physicsOutlines.Add(new Vector2[] { new(0f, 0f), new(2f, 0f), new(0f, 2f) });
        // No frame runs between changing the sprite and printing, so this printout shows whether
        // the area follows the renderer's sprite without a physics step.
        renderer.sprite = triangle;
        Print("Sprite area, renderer's sprite changed", spriteArea);
        triangle.physicsOutlines[0] = new Vector2[] { new(0f, 0f), new(3f, 0f), new(0f, 3f) };
        // The outline is replaced in place, and the invalidation call marks the sprite's physics
        // geometry as changed.
        triangle.InvalidatePhysicsGeometry();
        Print("Sprite area, sprite outline invalidated", spriteArea);
        areas.Add(spriteArea);

        // Composite area: two overlapping boxes merged into one outline, then as a chain.
        var composite = Area<PhysicsAreaComposite>("Composite area, polygons", a =>
        {
            a.m_Settings.m_Output = PhysicsAreaComposite.CompositeSettings.OutputType.Polygons;
            a.m_Geometry = TwoBoxes();
        });
        // The output type is switched after the build, and ApplyGeometry rebuilds at once without
        // running a frame.
        composite.m_Settings.m_Output = PhysicsAreaComposite.CompositeSettings.OutputType.Segments;
        composite.ApplyGeometry();
        Print("Composite area, segments", composite);
        areas.Add(composite);

        // Shared area work: material and filter from assets land on the shapes' definitions.
        var material = ScriptableObject.CreateInstance<PhysicsSurfaceMaterial>();
        material.value = new PhysicsShape.SurfaceMaterial { friction = 0.2f, bounciness = 0.9f };
        var filter = ScriptableObject.CreateInstance<PhysicsContactFilter>();
        filter.value = new PhysicsShape.ContactFilter { categories = 4, contacts = 6 };
        var dressed = Area<PhysicsAreaCircle>("Circle area with material and filter", a =>
        {
            a.m_MaterialAsset = material;
            a.m_ContactAsset = filter;
        });
        // Reads the first shape's definition to show the asset values copied onto it.
        var definition = dressed.First().definition;
        Console.WriteLine($"  friction {definition.surfaceMaterial.friction}, bounciness {definition.surfaceMaterial.bounciness}, layer {definition.contactFilter.categories}, contacts {definition.contactFilter.contacts}");
        // An edited asset rebuilds the area's shapes with the new value after the next step.
        material.value = new PhysicsShape.SurfaceMaterial { friction = 1f };
        material.NotifyChanged();
        EngineLoop.Run(1);
        Console.WriteLine($"Material asset edited: shape friction {dressed.First().definition.surfaceMaterial.friction}");
        // The first shape is kept before disabling, so its validity can be checked after the area
        // lets go of its shapes.
        var first = dressed.First();
        dressed.enabled = false;
        Console.WriteLine($"Disabled: {dressed.shapeCount} shapes, first shape valid {first.isValid}");
        areas.Add(dressed);

        foreach (var area in areas)
            area.gameObject.SetActive(false);

        RunAreaEvents();
    }

    /// <summary>
    /// Two 2-by-2 squares centred at x 0 and x 1 cover x from -1 to 1 and from 0 to 2, overlapping
    /// between 0 and 1, so their union spans -1 to 2.
    /// </summary>
    static PhysicsAreaComposite.CompositeGeometry TwoBoxes()
    {
        var geometry = new PhysicsAreaComposite.CompositeGeometry();
        foreach (var x in new[] { 0f, 1f })
        {
            var layer = PhysicsAreaComposite.CompositeLayer.defaultLayer;
            layer.geometry = new PhysicsShape.ShapeProxy(PolygonGeometry.Create(Square, 0f));
            layer.transformation = Placed(new Vector2(x, 0f), 0f, 1f, true);
            geometry.Add(layer);
        }
        return geometry;
    }

    // A falling ball area passes a static box area: contact begin and end reach the box's
    // UnityEvents, and the ball's callback target through the area's callback interface.
    static void RunAreaEvents()
    {
        Console.WriteLine("-- Area events --");
        // The Events callback source sends the box's contacts to its UnityEvents.
        var box = Add<PhysicsAreaPolygon>(Pose("Box", Vector3.zero, PhysicsBody.BodyType.Static).gameObject, a =>
        {
            a.m_Geometry = PolygonGeometry.Create(Square, 0f);
            a.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
        });
        box.onContactBegin.AddListener(e => Console.WriteLine($"Box event: contact begin {e.areaA.name} with {e.areaB.name}"));
        box.onContactEnd.AddListener(e => Console.WriteLine($"Box event: contact end {e.areaA.name} with {e.areaB.name}"));
        var ballObject = Pose("Ball", new Vector3(0f, 3f, 0f), PhysicsBody.BodyType.Dynamic).gameObject;
        var listener = ballObject.AddComponent<AreaListener>();
        // The ball sends its contacts to the listener object through the callback interface.
        var ball = Add<PhysicsAreaCircle>(ballObject, a => a.m_CallbackTarget = listener);
        // A trigger at y -4 lying below the box, so it only reports the ball if the ball gets past
        // the box.
        var sensor = Add<PhysicsAreaCircle>(Pose("Sensor", new Vector3(0f, -4f, 0f), PhysicsBody.BodyType.Static).gameObject, a =>
        {
            a.m_Definition.isTrigger = true;
            a.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
        });
        sensor.onTriggerBegin.AddListener(e => Console.WriteLine($"Sensor event: trigger begin by {e.visitorArea.name}"));
        sensor.onTriggerEnd.AddListener(e => Console.WriteLine($"Sensor event: trigger end by {e.visitorArea.name}"));

        // 150 single-frame runs give the ball time to fall from y 3 past the box and the sensor.
        for (int frame = 1; frame <= 150; frame++)
            EngineLoop.Run(1);
        Console.WriteLine($"Ball at y = {ball.transform.position.y:0.##}");
        box.gameObject.SetActive(false);
        ballObject.SetActive(false);
        sensor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Named as the ball area's callback target, so it receives that area's contact begin and end
    /// calls.
    /// </summary>
    sealed class AreaListener : MonoBehaviour, PhysicsAreaCallbacks.IContactCallback
    {
        public void OnContactBegin2D(PhysicsAreaCallbacks.ContactBeginEvent e) => Console.WriteLine($"Ball callback: contact begin {e.areaA.name} with {e.areaB.name}");
        public void OnContactEnd2D(PhysicsAreaCallbacks.ContactEndEvent e) => Console.WriteLine($"Ball callback: contact end {e.areaA.name} with {e.areaB.name}");
    }
}
