/*
 * Pairs the raw body-update event with the pose that received it. Also declares the interface a
 * callback target implements to receive these events when callbackSource is Pose.
 */
namespace Unity.U2D.Physics
{
    public readonly struct PhysicsPoseCallbacks
    {
        public readonly struct BodyUpdateEvent
        {
            public PhysicsPose pose { get; }
            public PhysicsEvents.BodyUpdateEvent bodyUpdateEvent { get; }

            internal BodyUpdateEvent(PhysicsPose pose, PhysicsEvents.BodyUpdateEvent bodyUpdateEvent)
            {
                this.pose = pose;
                this.bodyUpdateEvent = bodyUpdateEvent;
            }
        }

        public interface IBodyUpdateCallback
        {
            void OnBodyUpdate2D(BodyUpdateEvent bodyUpdateEvent);
        }
    }
}
