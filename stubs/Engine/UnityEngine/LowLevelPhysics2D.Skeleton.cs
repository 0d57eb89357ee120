// Stand-in for the engine's 2D physics API (UnityEngine.LowLevelPhysics2D): the type shells, nested
// enums, events and callback interfaces; the members live in the other LowLevelPhysics2D.*.cs files.
namespace UnityEngine.LowLevelPhysics2D
{
    public partial struct PhysicsWorld { public enum TransformPlane { XY, CarrierYZ, Hybrid } public enum TransformWriteMode { NoTransformWrite, SynchronizeTransformInterpolated } public struct TransformPlaneCustom { public Matrix4x4 fromCustom; } }
    public partial struct PhysicsWorldDefinition {}
    public partial struct PhysicsBody {}
    public partial struct PhysicsBodyDefinition {}
    public partial struct PhysicsShape { public enum ShapeType { Circle, Capsule, Segment, ChainSegment, Polygon } }
    public partial struct PhysicsShapeDefinition {}
    public partial struct PhysicsTransform {}
    public partial struct PhysicsRotate {}
    public static partial class PhysicsEvents { public delegate void PostSimulateEventHandler(PhysicsWorld world, float deltaTime); public delegate void WorldTransformPlaneChangeEventHandler(PhysicsWorld world, PhysicsWorld.TransformPlane oldPlane, PhysicsWorld.TransformPlane newPlane); public static event PostSimulateEventHandler PostSimulate; public static event WorldTransformPlaneChangeEventHandler WorldTransformPlaneChange; public enum JointEvent { Threshold } }
    public static partial class PhysicsCallbacks
    {
        public interface IBodyUpdateCallback { void OnBodyUpdate2D(PhysicsEvents.BodyUpdateEvent bodyUpdateEvent); }
        public interface IContactCallback { void OnContactBegin2D(PhysicsEvents.ContactBeginEvent beginEvent); void OnContactEnd2D(PhysicsEvents.ContactEndEvent endEvent); }
        public interface ITriggerCallback { void OnTriggerBegin2D(PhysicsEvents.TriggerBeginEvent beginEvent); void OnTriggerEnd2D(PhysicsEvents.TriggerEndEvent endEvent); }
        public interface IJointThresholdCallback { void OnJointThreshold2D(PhysicsEvents.JointThresholdEvent thresholdEvent); }
        public interface ITransformChangedCallback { void OnTransformChanged(PhysicsEvents.TransformChangeEvent transformChangeEvent); }
    }
    public partial struct PhysicsComposer { public enum Operation { Merge, Subtract } }
    public static partial class PhysicsMath {}
    public partial struct PhysicsJoint {}
    public partial struct PolygonGeometry {}
    public partial struct CircleGeometry {}
    public partial struct CapsuleGeometry {}
    public partial struct SegmentGeometry {}
    public partial struct ChainSegmentGeometry {}
    public partial struct ChainGeometry {}
    public partial struct PhysicsDistanceJoint {} public partial struct PhysicsDistanceJointDefinition {}
    public partial struct PhysicsFixedJoint {} public partial struct PhysicsFixedJointDefinition {}
    public partial struct PhysicsHingeJoint {} public partial struct PhysicsHingeJointDefinition {}
    public partial struct PhysicsIgnoreJoint {} public partial struct PhysicsIgnoreJointDefinition {}
    public partial struct PhysicsRelativeJoint {} public partial struct PhysicsRelativeJointDefinition {}
    public partial struct PhysicsSliderJoint {} public partial struct PhysicsSliderJointDefinition {}
    public partial struct PhysicsWheelJoint {} public partial struct PhysicsWheelJointDefinition {}
}
