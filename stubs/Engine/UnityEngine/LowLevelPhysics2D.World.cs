// Stand-in for the engine's 2D physics API: worlds, bodies, shapes and joints are handles into
// tables that hold each one with the definition and geometry it was created with and return them.
// The physics engine is not rebuilt: EngineLoop.FixedStep steps every world, which moves dynamic
// bodies by gravity and their velocity, writes their poses to their transforms, and reports contact
// and trigger begin/end for shapes whose bounding boxes start or stop overlapping, and a joint
// threshold for a joint whose anchors drift further apart than its force threshold. Registered
// transforms are compared with their last seen pose before each step to report their changes.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Jobs;

namespace UnityEngine.LowLevelPhysics2D
{
    public partial struct PhysicsUserData {}

    public partial struct PhysicsWorldDefinition
    {
        public Vector2 gravity;
        public PhysicsWorld.TransformPlane transformPlane;
        public PhysicsWorld.TransformWriteMode transformWriteMode;

        public static PhysicsWorldDefinition defaultDefinition => new PhysicsWorldDefinition { gravity = new Vector2(0f, -9.81f), transformWriteMode = PhysicsWorld.TransformWriteMode.SynchronizeTransformInterpolated };
    }

    public partial struct PhysicsWorld : IEquatable<PhysicsWorld>
    {
        internal sealed class Data
        {
            public PhysicsWorldDefinition definition;
            public PhysicsUserData userData;
            public int ownerKey;
            public readonly HashSet<(int, int)> touching = new HashSet<(int, int)>();
            public readonly Dictionary<(long, long), int> groupContacts = new Dictionary<(long, long), int>();
        }

        sealed class Registration { public Transform transform; public PhysicsCallbacks.ITransformChangedCallback callback; public Vector3 position, scale; public Quaternion rotation; public Transform parent; }

        internal static readonly Dictionary<int, Data> s_Worlds = new Dictionary<int, Data>();
        static readonly List<Registration> s_Registrations = new List<Registration>();
        static readonly Dictionary<int, object> s_OwnerKeys = new Dictionary<int, object>();
        static int s_NextId, s_NextKey, s_NextGroup;
        static int s_DefaultId;

        internal int m_Id;

        public const float minEdgeLength = 0.005f;

        public static PhysicsWorld Create(PhysicsWorldDefinition definition)
        {
            var id = ++s_NextId;
            s_Worlds[id] = new Data { definition = definition };
            return new PhysicsWorld { m_Id = id };
        }

        public static PhysicsWorld defaultWorld
        {
            get
            {
                if (!s_Worlds.ContainsKey(s_DefaultId))
                    s_DefaultId = Create(PhysicsWorldDefinition.defaultDefinition).m_Id;
                return new PhysicsWorld { m_Id = s_DefaultId };
            }
        }

        public bool isValid => s_Worlds.ContainsKey(m_Id);
        public bool isDefaultWorld => isValid && m_Id == s_DefaultId;
        internal Data data => s_Worlds[m_Id];

        public PhysicsWorldDefinition definition
        {
            get => data.definition;
            set
            {
                var oldPlane = data.definition.transformPlane;
                data.definition = value;
                if (oldPlane != value.transformPlane)
                    PhysicsEvents.RaiseWorldTransformPlaneChange(this, oldPlane, value.transformPlane);
            }
        }

        public PhysicsUserData userData { get => data.userData; set => data.userData = value; }
        public TransformPlane transformPlane => data.definition.transformPlane;
        public TransformPlaneCustom transformPlaneCustom => new TransformPlaneCustom { fromCustom = new Matrix4x4 { m02 = 1f, m11 = 1f, m20 = 1f, m33 = 1f } };
        public TransformWriteMode transformWriteMode => data.definition.transformWriteMode;

        public int SetOwner(object owner) => data.ownerKey = CreateOwnerKey(owner);

        public bool Destroy(int ownerKey)
        {
            if (!isValid || (data.ownerKey != 0 && data.ownerKey != ownerKey))
                return false;
            foreach (var joint in PhysicsJoint.InWorld(m_Id))
                PhysicsJoint.s_Joints.Remove(joint);
            foreach (var body in PhysicsBody.InWorld(m_Id))
                new PhysicsBody { m_Id = body }.Remove();
            return s_Worlds.Remove(m_Id);
        }

        public static PhysicsGroup CreateGroup() => new PhysicsGroup { m_Id = ++s_NextGroup };

        public static int CreateOwnerKey(object owner)
        {
            var key = ++s_NextKey;
            s_OwnerKeys[key] = owner;
            return key;
        }

        public static void RegisterTransformChange(Transform transform, PhysicsCallbacks.ITransformChangedCallback callback)
        {
            var registration = new Registration { transform = transform, callback = callback };
            Snapshot(registration);
            s_Registrations.Add(registration);
        }

        public static void UnregisterTransformChange(Transform transform, PhysicsCallbacks.ITransformChangedCallback callback) =>
            s_Registrations.RemoveAll(r => r.transform == transform && r.callback == callback);

        public TransformAccessArray GetOwnedTransforms()
        {
            var transforms = new List<Transform>();
            foreach (var id in PhysicsBody.InWorld(m_Id))
                if (PhysicsBody.s_Bodies[id].transformObject != null)
                    transforms.Add(PhysicsBody.s_Bodies[id].transformObject);
            return new TransformAccessArray(transforms);
        }

        static void Snapshot(Registration r)
        {
            r.position = r.transform.position;
            r.rotation = r.transform.rotation;
            r.scale = r.transform.lossyScale;
            r.parent = r.transform.parent;
        }

        // Reports each registered transform whose pose or parent changed since it was last seen.
        static void SendTransformChanges()
        {
            foreach (var r in s_Registrations.ToArray())
            {
                if (r.transform == null)
                    continue;
                TransformChangeReason reason = 0;
                if (r.transform.position != r.position) reason |= TransformChangeReason.Translation;
                if (r.transform.rotation != r.rotation) reason |= TransformChangeReason.Rotation;
                if (r.transform.lossyScale != r.scale) reason |= TransformChangeReason.Scale;
                if (r.transform.parent != r.parent) reason |= TransformChangeReason.Hierarchy;
                Snapshot(r);
                if (reason != 0)
                    r.callback.OnTransformChanged(new PhysicsEvents.TransformChangeEvent { transform = r.transform, changeReason = reason });
            }
        }

        /// <summary>The engine's fixed step: every world is simulated by deltaTime.</summary>
        internal static void SimulateAll(float deltaTime)
        {
            SendTransformChanges();
            foreach (var id in new List<int>(s_Worlds.Keys))
            {
                if (!s_Worlds.ContainsKey(id))
                    continue;
                var world = new PhysicsWorld { m_Id = id };
                world.Simulate(deltaTime);
                PhysicsEvents.RaisePostSimulate(world, deltaTime);
            }
            foreach (var r in s_Registrations)
                if (r.transform != null)
                    Snapshot(r);
        }

        void Simulate(float deltaTime)
        {
            var gravity = data.definition.gravity;
            var moved = new List<PhysicsBody>();
            foreach (var id in PhysicsBody.InWorld(m_Id))
            {
                var body = PhysicsBody.s_Bodies[id];
                // A body here stays awake until awake is set false, because the step never puts a
                // resting body to sleep; the engine's solver can put a body that stays at rest to
                // sleep, and it stops moving until it is woken.
                if (body.definition.type == PhysicsBody.BodyType.Static || !body.awake)
                    continue;
                if (body.definition.type == PhysicsBody.BodyType.Dynamic)
                    body.linearVelocity += gravity * deltaTime;
                body.transform.position += body.linearVelocity * deltaTime;
                body.transform.rotation = PhysicsRotate.FromRadians(body.transform.rotation.radians + body.angularVelocity * deltaTime);
                moved.Add(new PhysicsBody { m_Id = id });
            }

            foreach (var body in moved)
            {
                if (transformWriteMode != TransformWriteMode.NoTransformWrite)
                    body.WritePose();
                if (body.callbackTarget is PhysicsCallbacks.IBodyUpdateCallback target)
                    target.OnBodyUpdate2D(new PhysicsEvents.BodyUpdateEvent { body = body });
            }

            // Contacts are only reported here: no body is pushed out of another and no velocity
            // changes on touching. The engine resolves touching dynamic bodies, so they do not
            // pass through each other.
            UpdateContacts();
            PhysicsJoint.SendThresholds(m_Id);
        }

        void UpdateContacts()
        {
            // Each shape's bounding box is found once per step.
            var shapes = new List<(PhysicsShape shape, Vector2 min, Vector2 max)>();
            foreach (var id in PhysicsBody.InWorld(m_Id))
                foreach (var shapeId in PhysicsBody.s_Bodies[id].shapes)
                {
                    var shape = new PhysicsShape { m_Id = shapeId };
                    var (min, max) = shape.Bounds();
                    shapes.Add((shape, min, max));
                }

            var touching = new HashSet<(int, int)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    var (a, minA, maxA) = shapes[i];
                    var (b, minB, maxB) = shapes[j];
                    // Two shapes count as touching as soon as their bounding boxes overlap. For
                    // example, two circles whose boxes meet only at the corners begin a contact
                    // here. The engine begins a contact only when the shapes themselves touch.
                    if (minA.x <= maxB.x && minB.x <= maxA.x && minA.y <= maxB.y && minB.y <= maxA.y && PhysicsShape.CanTouch(a, b))
                        touching.Add((a.m_Id, b.m_Id));
                }

            foreach (var pair in data.touching)
                if (!touching.Contains(pair))
                    SendPair(pair, false);
            foreach (var pair in touching)
                if (!data.touching.Contains(pair))
                    SendPair(pair, true);
            data.touching.Clear();
            data.touching.UnionWith(touching);
        }

        // A begin is the group pair's first when no other shapes of the two groups touch yet, an
        // end its last when none touch any more; a shape with no group is a group of its own.
        void SendPair((int, int) pair, bool begin)
        {
            var shapeA = new PhysicsShape { m_Id = pair.Item1 };
            var shapeB = new PhysicsShape { m_Id = pair.Item2 };
            var groupPair = (PhysicsShape.GroupKey(pair.Item1), PhysicsShape.GroupKey(pair.Item2));
            data.groupContacts.TryGetValue(groupPair, out var count);
            data.groupContacts[groupPair] = count + (begin ? 1 : -1);
            bool edge = begin ? count == 0 : count == 1;
            var targets = new[] { shapeA.isValid ? shapeA.callbackTarget : null, shapeB.isValid ? shapeB.callbackTarget : null };
            if (targets[1] == targets[0])
                targets[1] = null;

            bool aIsTrigger = PhysicsShape.IsTrigger(pair.Item1);
            bool isTrigger = aIsTrigger || PhysicsShape.IsTrigger(pair.Item2);
            var (trigger, visitor) = aIsTrigger ? (shapeA, shapeB) : (shapeB, shapeA);
            foreach (var target in targets)
            {
                if (isTrigger && target is PhysicsCallbacks.ITriggerCallback triggerCallback)
                {
                    if (begin) triggerCallback.OnTriggerBegin2D(new PhysicsEvents.TriggerBeginEvent { triggerShape = trigger, visitorShape = visitor, firstGroup = edge });
                    else triggerCallback.OnTriggerEnd2D(new PhysicsEvents.TriggerEndEvent { triggerShape = trigger, visitorShape = visitor, lastGroup = edge });
                }
                else if (!isTrigger && target is PhysicsCallbacks.IContactCallback contactCallback)
                {
                    if (begin) contactCallback.OnContactBegin2D(new PhysicsEvents.ContactBeginEvent { shapeA = shapeA, shapeB = shapeB, firstGroup = edge });
                    else contactCallback.OnContactEnd2D(new PhysicsEvents.ContactEndEvent { shapeA = shapeA, shapeB = shapeB, lastGroup = edge });
                }
            }
        }

        public bool Equals(PhysicsWorld other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is PhysicsWorld other && Equals(other);
        public override int GetHashCode() => m_Id;
        public static bool operator ==(PhysicsWorld a, PhysicsWorld b) => a.m_Id == b.m_Id;
        public static bool operator !=(PhysicsWorld a, PhysicsWorld b) => a.m_Id != b.m_Id;
        public override string ToString() => $"PhysicsWorld({m_Id})";

        public struct PhysicsGroup { internal int m_Id; }
        [Flags] public enum TransformChangeReason { Translation = 1, Rotation = 2, Scale = 4, Hierarchy = 8, CustomSpace = 16, WorldChanged = 32 }
    }

    public partial struct PhysicsBodyDefinition
    {
        public PhysicsBody.BodyType type;
        public Vector2 position;
        public PhysicsRotate rotation;
        public Vector2 linearVelocity;
        public float angularVelocity;
        public bool awake;

        public static PhysicsBodyDefinition defaultDefinition => new PhysicsBodyDefinition { rotation = PhysicsRotate.identity, awake = true };
    }

    public partial struct PhysicsBody : IEquatable<PhysicsBody>
    {
        public enum BodyType { Static, Kinematic, Dynamic }

        internal sealed class Data
        {
            public int world;
            public PhysicsBodyDefinition definition;
            public PhysicsTransform transform;
            public Vector2 linearVelocity;
            public float angularVelocity;
            public bool awake, selectedDrawing;
            public Transform transformObject;
            public PhysicsUserData userData;
            public object callbackTarget;
            public int ownerKey;
            public readonly List<int> shapes = new List<int>();
        }

        internal static readonly Dictionary<int, Data> s_Bodies = new Dictionary<int, Data>();
        static int s_NextId;

        internal int m_Id;

        public static PhysicsBody Create(PhysicsWorld world, PhysicsBodyDefinition definition)
        {
            if (!world.isValid)
                return default;
            var id = ++s_NextId;
            s_Bodies[id] = new Data { world = world.m_Id };
            var body = new PhysicsBody { m_Id = id };
            body.definition = definition;
            return body;
        }

        internal static List<int> InWorld(int world)
        {
            var ids = new List<int>();
            foreach (var pair in s_Bodies)
                if (pair.Value.world == world)
                    ids.Add(pair.Key);
            return ids;
        }

        public bool isValid => s_Bodies.ContainsKey(m_Id);
        Data data => s_Bodies[m_Id];
        public PhysicsWorld world => new PhysicsWorld { m_Id = data.world };

        public PhysicsBodyDefinition definition
        {
            get => data.definition;
            set
            {
                data.definition = value;
                data.transform = new PhysicsTransform { position = value.position, rotation = value.rotation };
                data.linearVelocity = value.linearVelocity;
                data.angularVelocity = value.angularVelocity;
                data.awake = value.awake;
            }
        }

        public PhysicsTransform transform { get => data.transform; set => data.transform = value; }
        public Vector2 linearVelocity { get => data.linearVelocity; set => data.linearVelocity = value; }
        public float angularVelocity { get => data.angularVelocity; set => data.angularVelocity = value; }
        public bool awake { get => data.awake; set => data.awake = value; }
        public bool selectedDrawing { get => data.selectedDrawing; set => data.selectedDrawing = value; }
        public Transform transformObject { get => data.transformObject; set => data.transformObject = value; }
        public PhysicsUserData userData { get => data.userData; set => data.userData = value; }
        public object callbackTarget { get => data.callbackTarget; set => data.callbackTarget = value; }
        public int shapeCount => data.shapes.Count;

        public int SetOwner(object owner) => data.ownerKey = PhysicsWorld.CreateOwnerKey(owner);

        public bool Destroy(int ownerKey)
        {
            if (!isValid || (data.ownerKey != 0 && data.ownerKey != ownerKey))
                return false;
            foreach (var joint in PhysicsJoint.OnBody(m_Id))
                PhysicsJoint.s_Joints.Remove(joint);
            Remove();
            return true;
        }

        internal void Remove()
        {
            foreach (var shape in data.shapes)
                PhysicsShape.s_Shapes.Remove(shape);
            s_Bodies.Remove(m_Id);
        }

        /// <summary>Writes the body's pose to its transform object on the world's transform plane.</summary>
        public void WritePose()
        {
            var target = data.transformObject;
            if (target == null)
                return;
            var plane = world.transformPlane;
            var offset = PhysicsMath.GetTranslationIgnoredAxes(plane) * PhysicsMath.GetTranslationIgnoredAxis(target.position, plane);
            target.position = PhysicsMath.ToPosition3D(data.transform.position, offset, plane);
            target.rotation = PhysicsMath.ToRotationFast3D(data.transform.rotation.radians, plane);
        }

        // Mass plays no part in this stand-in's step: gravity moves every dynamic body alike.
        public void ApplyMassFromShapes() {}

        public PhysicsShape CreateShape(CircleGeometry geometry, PhysicsShapeDefinition definition) => PhysicsShape.Create(this, new PhysicsShape.ShapeProxy(geometry), definition);
        public PhysicsShape CreateShape(CapsuleGeometry geometry, PhysicsShapeDefinition definition) => PhysicsShape.Create(this, new PhysicsShape.ShapeProxy(geometry), definition);
        public PhysicsShape CreateShape(SegmentGeometry geometry, PhysicsShapeDefinition definition) => PhysicsShape.Create(this, new PhysicsShape.ShapeProxy(geometry), definition);
        public PhysicsShape CreateShape(ChainSegmentGeometry geometry, PhysicsShapeDefinition definition) => PhysicsShape.Create(this, new PhysicsShape.ShapeProxy(geometry), definition);
        public PhysicsShape CreateShape(PolygonGeometry geometry, PhysicsShapeDefinition definition) => PhysicsShape.Create(this, new PhysicsShape.ShapeProxy(geometry), definition);

        public NativeArray<PhysicsShape> CreateShapeBatch(ReadOnlySpan<PolygonGeometry> geometry, PhysicsShapeDefinition definition, Allocator allocator)
        {
            var shapes = new NativeArray<PhysicsShape>(geometry.Length, allocator);
            for (int i = 0; i < geometry.Length; i++)
                shapes[i] = CreateShape(geometry[i], definition);
            return shapes;
        }

        public NativeArray<PhysicsShape> CreateShapeBatch(ReadOnlySpan<ChainSegmentGeometry> geometry, PhysicsShapeDefinition definition, Allocator allocator)
        {
            var shapes = new NativeArray<PhysicsShape>(geometry.Length, allocator);
            for (int i = 0; i < geometry.Length; i++)
                shapes[i] = CreateShape(geometry[i], definition);
            return shapes;
        }

        public NativeArray<PhysicsShape> GetShapes(Allocator allocator)
        {
            var shapes = new NativeArray<PhysicsShape>(data.shapes.Count, allocator);
            for (int i = 0; i < data.shapes.Count; i++)
                shapes[i] = new PhysicsShape { m_Id = data.shapes[i] };
            return shapes;
        }

        public bool Equals(PhysicsBody other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is PhysicsBody other && Equals(other);
        public override int GetHashCode() => m_Id;
        public static bool operator ==(PhysicsBody a, PhysicsBody b) => a.m_Id == b.m_Id;
        public static bool operator !=(PhysicsBody a, PhysicsBody b) => a.m_Id != b.m_Id;
        public override string ToString() => $"PhysicsBody({m_Id})";
    }

    public partial struct PhysicsShapeDefinition
    {
        public PhysicsShape.ContactFilter contactFilter;
        public PhysicsShape.SurfaceMaterial surfaceMaterial;
        public bool isTrigger;
        public bool startMassUpdate;

        public static PhysicsShapeDefinition defaultDefinition => new PhysicsShapeDefinition { contactFilter = PhysicsShape.ContactFilter.defaultFilter, surfaceMaterial = PhysicsShape.SurfaceMaterial.defaultMaterial, startMassUpdate = true };
    }

    public partial struct PhysicsShape
    {
        public struct ContactFilter
        {
            public ulong categories, contacts;
            public static ContactFilter defaultFilter => new ContactFilter { categories = 1, contacts = ulong.MaxValue };
        }

        public struct SurfaceMaterial
        {
            public float friction, bounciness;
            public static SurfaceMaterial defaultMaterial => new SurfaceMaterial { friction = 0.6f };
        }

        public struct ShapeProxy
        {
            internal object m_Geometry;

            public ShapeProxy(CircleGeometry geometry) { m_Geometry = geometry; }
            public ShapeProxy(CapsuleGeometry geometry) { m_Geometry = geometry; }
            public ShapeProxy(SegmentGeometry geometry) { m_Geometry = geometry; }
            public ShapeProxy(ChainSegmentGeometry geometry) { m_Geometry = geometry; }
            public ShapeProxy(PolygonGeometry geometry) { m_Geometry = geometry; }

            public bool isValid => m_Geometry != null;
            public ShapeType shapeType => m_Geometry switch
            {
                CircleGeometry => ShapeType.Circle,
                CapsuleGeometry => ShapeType.Capsule,
                SegmentGeometry => ShapeType.Segment,
                ChainSegmentGeometry => ShapeType.ChainSegment,
                _ => ShapeType.Polygon,
            };
            public CircleGeometry circleGeometry => m_Geometry is CircleGeometry g ? g : default;
            public CapsuleGeometry capsuleGeometry => m_Geometry is CapsuleGeometry g ? g : default;
            public SegmentGeometry segmentGeometry => m_Geometry is SegmentGeometry g ? g : default;
            public ChainSegmentGeometry chainSegmentGeometry => m_Geometry is ChainSegmentGeometry g ? g : default;
            public PolygonGeometry polygonGeometry => m_Geometry is PolygonGeometry g ? g : default;

            // The geometry's points in body space and the radius around them.
            internal (List<Vector2> points, float radius) Outline()
            {
                switch (m_Geometry)
                {
                    case CircleGeometry g: return (new List<Vector2> { g.center }, g.radius);
                    case CapsuleGeometry g: return (new List<Vector2> { g.center1, g.center2 }, g.radius);
                    case SegmentGeometry g: return (new List<Vector2> { g.point1, g.point2 }, 0f);
                    case ChainSegmentGeometry g: return (new List<Vector2> { g.segment.point1, g.segment.point2 }, 0f);
                    case PolygonGeometry g: return (new List<Vector2>(g.AsReadOnlySpan().ToArray()), g.radius);
                    default: return (new List<Vector2>(), 0f);
                }
            }
        }

        internal sealed class Data
        {
            public int body;
            public ShapeProxy geometry;
            public PhysicsShapeDefinition definition;
            public PhysicsUserData userData;
            public object callbackTarget, owner;
            public PhysicsWorld.PhysicsGroup physicsGroup;
            public int ownerKey;
            public bool selectedDrawing;
        }

        internal static readonly Dictionary<int, Data> s_Shapes = new Dictionary<int, Data>();
        static int s_NextId;

        internal int m_Id;

        internal static PhysicsShape Create(PhysicsBody body, ShapeProxy geometry, PhysicsShapeDefinition definition)
        {
            if (!body.isValid)
                return default;
            var id = ++s_NextId;
            s_Shapes[id] = new Data { body = body.m_Id, geometry = geometry, definition = definition };
            PhysicsBody.s_Bodies[body.m_Id].shapes.Add(id);
            return new PhysicsShape { m_Id = id };
        }

        public bool isValid => s_Shapes.ContainsKey(m_Id);
        Data data => s_Shapes[m_Id];
        public PhysicsBody body => new PhysicsBody { m_Id = data.body };
        public ShapeType shapeType => data.geometry.shapeType;
        public PhysicsShapeDefinition definition { get => data.definition; set => data.definition = value; }
        public PhysicsUserData userData { get => data.userData; set => data.userData = value; }
        public object callbackTarget { get => data.callbackTarget; set => data.callbackTarget = value; }
        public object owner => data.owner;
        public PhysicsWorld.PhysicsGroup physicsGroup { get => data.physicsGroup; set => data.physicsGroup = value; }
        public CircleGeometry circleGeometry { get => data.geometry.circleGeometry; set => data.geometry = new ShapeProxy(value); }
        public CapsuleGeometry capsuleGeometry { get => data.geometry.capsuleGeometry; set => data.geometry = new ShapeProxy(value); }
        public SegmentGeometry segmentGeometry { get => data.geometry.segmentGeometry; set => data.geometry = new ShapeProxy(value); }
        public ChainSegmentGeometry chainSegmentGeometry { get => data.geometry.chainSegmentGeometry; set => data.geometry = new ShapeProxy(value); }
        public PolygonGeometry polygonGeometry { get => data.geometry.polygonGeometry; set => data.geometry = new ShapeProxy(value); }

        public static void SetOwner(ReadOnlySpan<PhysicsShape> shapes, object owner, int ownerKey)
        {
            foreach (var shape in shapes)
                if (shape.isValid) { shape.data.owner = owner; shape.data.ownerKey = ownerKey; }
        }

        public static void SetSelectedDrawing(ReadOnlySpan<PhysicsShape> shapes, bool selectedDrawing)
        {
            foreach (var shape in shapes)
                if (shape.isValid) shape.data.selectedDrawing = selectedDrawing;
        }

        public static void SetBatchGeometry(ReadOnlySpan<PhysicsShape> shapes, ReadOnlySpan<ChainSegmentGeometry> geometry)
        {
            for (int i = 0; i < shapes.Length && i < geometry.Length; i++)
                if (shapes[i].isValid) shapes[i].data.geometry = new ShapeProxy(geometry[i]);
        }

        public static void DestroyBatch(ReadOnlySpan<PhysicsShape> shapes, bool updateBodyMass, int ownerKey)
        {
            foreach (var shape in shapes)
            {
                if (!shape.isValid || (shape.data.ownerKey != 0 && shape.data.ownerKey != ownerKey))
                    continue;
                if (PhysicsBody.s_Bodies.TryGetValue(shape.data.body, out var body))
                    body.shapes.Remove(shape.m_Id);
                s_Shapes.Remove(shape.m_Id);
            }
        }

        internal static long GroupKey(int id) => s_Shapes.TryGetValue(id, out var shape) && shape.physicsGroup.m_Id != 0 ? shape.physicsGroup.m_Id : -id;
        internal static bool IsTrigger(int id) => s_Shapes.TryGetValue(id, out var shape) && shape.definition.isTrigger;

        // The shape's world-space bounding box from its geometry and its body's pose.
        internal (Vector2 min, Vector2 max) Bounds()
        {
            var (points, radius) = data.geometry.Outline();
            var pose = body.transform;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var local in points)
            {
                var p = pose.TransformPoint(local);
                minX = Mathf.Min(minX, p.x - radius); maxX = Mathf.Max(maxX, p.x + radius);
                minY = Mathf.Min(minY, p.y - radius); maxY = Mathf.Max(maxY, p.y + radius);
            }
            return (new Vector2(minX, minY), new Vector2(maxX, maxY));
        }

        // Shapes on two bodies, not both static, not joined by an ignore joint, whose filters
        // accept each other.
        internal static bool CanTouch(PhysicsShape a, PhysicsShape b)
        {
            var bodyA = a.body;
            var bodyB = b.body;
            if (bodyA == bodyB || PhysicsJoint.Ignores(bodyA, bodyB))
                return false;
            if (bodyA.definition.type == PhysicsBody.BodyType.Static && bodyB.definition.type == PhysicsBody.BodyType.Static)
                return false;
            var filterA = a.definition.contactFilter;
            var filterB = b.definition.contactFilter;
            return (filterA.categories & filterB.contacts) != 0 && (filterB.categories & filterA.contacts) != 0;
        }
    }

    public static partial class PhysicsEvents
    {
        public struct BodyUpdateEvent { public PhysicsBody body; }
        public struct ContactBeginEvent { public PhysicsShape shapeA, shapeB; public bool firstGroup; }
        public struct ContactEndEvent { public PhysicsShape shapeA, shapeB; public bool lastGroup; }
        public struct TriggerBeginEvent { public PhysicsShape triggerShape, visitorShape; public bool firstGroup; }
        public struct TriggerEndEvent { public PhysicsShape triggerShape, visitorShape; public bool lastGroup; }
        public struct JointThresholdEvent { public PhysicsJoint joint; }
        public struct TransformChangeEvent
        {
            public Transform transform;
            public PhysicsWorld.TransformChangeReason changeReason;
            public static class ChangeReason { public const PhysicsWorld.TransformChangeReason Hierarchy = PhysicsWorld.TransformChangeReason.Hierarchy; }
        }

        internal static void RaisePostSimulate(PhysicsWorld world, float deltaTime) => PostSimulate?.Invoke(world, deltaTime);
        internal static void RaiseWorldTransformPlaneChange(PhysicsWorld world, PhysicsWorld.TransformPlane oldPlane, PhysicsWorld.TransformPlane newPlane) => WorldTransformPlaneChange?.Invoke(world, oldPlane, newPlane);
    }
}
