using System;
using System.Collections.Generic;
using System.Linq;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;
using Xunit;

// Each test builds its own objects on poses in the default world and deactivates them at the end,
// since worlds, bodies and shapes live in the stand-in's static tables.
public class PhysicsAreaTests : IDisposable
{
    static readonly Vector2[] Square = { new(-1f, -1f), new(1f, -1f), new(1f, 1f), new(-1f, 1f) };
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
        go.AddComponent<PhysicsPose>().m_Definition.type = type;
        var area = go.AddComponent<T>();
        setFields(area);
        go.SetActive(true);
        EngineLoop.Run(1);
        return area;
    }

    static PhysicsCompoundTransform Placed(Vector2 position, float degrees, float scale, bool scaleRadius) => new PhysicsCompoundTransform
    {
        transform = new PhysicsTransform { position = position, rotation = PhysicsRotate.FromRadians(degrees * Mathf.Deg2Rad) },
        scale = scale,
        scaleRadius = scaleRadius,
    };

    static Vector2 Round(Vector2 v) => new Vector2(MathF.Round(v.x, 3) + 0f, MathF.Round(v.y, 3) + 0f);
    static Vector2[] Vertices(PhysicsShape shape) => shape.polygonGeometry.AsReadOnlySpan().ToArray().Select(Round).ToArray();

    [Theory]
    [InlineData(true, 1f)]
    [InlineData(false, 0.5f)]
    public void PrimitiveAreas_PlaceTheirGeometryByTheirTransformation(bool scaleRadius, float radius)
    {
        var circle = Area<PhysicsAreaCircle>(a =>
        {
            a.m_Geometry = new CircleGeometry { radius = 0.5f };
            a.m_Transformation = Placed(new Vector2(1f, 0f), 0f, 2f, scaleRadius);
        });
        var capsule = Area<PhysicsAreaPrimitive>(a =>
        {
            a.m_ShapeType = PhysicsShape.ShapeType.Capsule;
            a.m_CapsuleGeometry = new CapsuleGeometry { center1 = new Vector2(0f, -1f), center2 = new Vector2(0f, 1f), radius = 0.25f };
            a.m_Transformation = Placed(Vector2.zero, 90f, 1f, true);
        });

        var shape = Assert.Single(circle);
        Assert.Equal(PhysicsShape.ShapeType.Circle, shape.shapeType);
        Assert.Equal((new Vector2(1f, 0f), radius), (shape.circleGeometry.center, shape.circleGeometry.radius));
        var turned = Assert.Single(capsule).capsuleGeometry;
        Assert.Equal((new Vector2(1f, 0f), new Vector2(-1f, 0f)), (Round(turned.center1), Round(turned.center2)));
    }

    [Fact]
    public void PathArea_MakesOneChainSegmentPerEdge()
    {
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
        var area = Area<PhysicsAreaSprite>(a => (renderer = a.gameObject.AddComponent<SpriteRenderer>()).sprite = square);
        Assert.Equal(Square, Vertices(Assert.Single(area)));

        renderer.sprite = triangle;
        Assert.Equal(new Vector2[] { new(0f, 0f), new(2f, 0f), new(0f, 2f) }, Vertices(Assert.Single(area)));

        triangle.physicsOutlines[0] = new Vector2[] { new(0f, 0f), new(3f, 0f), new(0f, 3f) };
        triangle.InvalidatePhysicsGeometry();
        Assert.Equal(new Vector2[] { new(0f, 0f), new(3f, 0f), new(0f, 3f) }, Vertices(Assert.Single(area)));
    }

    [Fact]
    public void SpriteCache_ReusesPerSpriteAndSettings_UntilInvalidated()
    {
        var sprite = new Sprite();
        sprite.physicsOutlines.Add(Square);
        var first = PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _);

        Assert.True(first == PhysicsSpriteCache.GetPolygons(sprite, 8, true, out _));
        Assert.False(first == PhysicsSpriteCache.GetPolygons(sprite, 3, true, out _));
        Sprite changed = null;
        Action<Sprite> handler = s => changed = s;
        PhysicsSpriteExtensions.physicsGeometryChanged += handler;
        sprite.physicsOutlines[0] = new Vector2[] { new(0f, 0f), new(1f, 0f), new(0f, 1f) };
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
        composite.ApplyGeometry();
        var chain = composite.Select(s => s.chainSegmentGeometry.segment).ToArray();
        Assert.All(chain, (s, i) => Assert.Equal(s.point2, chain[(i + 1) % chain.Length].point1));
        Assert.Equal(new Vector2(-1f, -1f), chain.Select(s => s.point1).Aggregate(Vector2.Min));

        // The second box cut from the first leaves the first box's left half.
        var cut = composite.m_Geometry[1];
        cut.m_Composite.m_Operation = PhysicsComposer.Operation.Subtract;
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
        Assert.Equal((4ul, 6ul), (shape.definition.contactFilter.categories, shape.definition.contactFilter.contacts));
        material.value = new PhysicsShape.SurfaceMaterial { friction = 1f };
        material.NotifyChanged();
        EngineLoop.Run(1);
        Assert.Equal(1f, Assert.Single(area).definition.surfaceMaterial.friction);

        shape = area.First();
        area.enabled = false;
        Assert.False(shape.isValid);
        Assert.Equal(0, area.shapeCount);
    }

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
        Area<PhysicsAreaPolygon>(a =>
        {
            a.name = "Box";
            a.m_Geometry = PolygonGeometry.Create(Square, 0f);
            a.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
            a.onContactBegin.AddListener(e => events.Add($"begin {e.areaA.name} {e.areaB.name}"));
            a.onContactEnd.AddListener(e => events.Add($"end {e.areaA.name} {e.areaB.name}"));
        });
        Area<PhysicsAreaCircle>(a =>
        {
            a.m_Definition.isTrigger = true;
            a.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
            a.onTriggerBegin.AddListener(e => events.Add($"trigger begin {e.visitorArea.name}"));
            a.onTriggerEnd.AddListener(e => events.Add($"trigger end {e.visitorArea.name}"));
        }, new Vector3(0f, -4f, 0f));
        Listener listener = null;
        Area<PhysicsAreaCircle>(a => (a.name, a.m_CallbackTarget) = ("Ball", listener = a.gameObject.AddComponent<Listener>()), new Vector3(0f, 3f, 0f), PhysicsBody.BodyType.Dynamic);

        EngineLoop.Run(150);

        Assert.Equal(new[] { "begin Box Ball", "end Box Ball", "trigger begin Ball", "trigger end Ball" }, events);
        Assert.Equal(new[] { "begin Box Ball", "end Box Ball" }, listener.events);
    }
}
