/*
 * Carries a joint threshold event from the physics world together with the constraint that
 * forwarded it. It also defines the interface a callback target implements to receive these events
 * when a constraint's callbackSource is Constraint. PhysicsConstraint builds each event in its own
 * threshold handler and passes it either to that interface or to its UnityEvent.
 */
using Unity.Mathematics;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// A collection of methods to receive physics callbacks in the physics world from a physics constraint.
    /// </summary>
    /// <seealso cref="PhysicsConstraint.callbackSource"/>
    public readonly struct PhysicsConstraintCallbacks
    {
        /// <summary>
        /// A collection of callback events.
        /// </summary>
        /// <seealso cref="PhysicsCallbacks"/>
        public readonly struct JointThresholdEvent
        {
            /// <summary>
            /// The physics <see cref="PhysicsConstraint"/> that the event originated from.
            /// </summary>
            public PhysicsConstraint constraint { get; }
            /// <summary>
            /// The physics event data that descends from <see cref="PhysicsEvents.JointEvent"/>.
            /// </summary>
            public PhysicsEvents.JointThresholdEvent thresholdEvent { get; }

            /// <summary>
            /// The constructor is internal, so these events are created only inside this assembly,
            /// by the constraint that received the joint's threshold callback.
            /// </summary>
            internal JointThresholdEvent
            (
                PhysicsConstraint constraint,
                PhysicsEvents.JointThresholdEvent thresholdEvent
            )
            {
                this.constraint = constraint;
                this.thresholdEvent = thresholdEvent;
            }
        }

        /// <summary>
        /// The receiver interface for the <see cref="PhysicsEvents.JointEvent.Threshold"/> UnityEvents via a <see cref="PhysicsJoint"/> or <see cref="PhysicsConstraint"/>.
        /// </summary>
        /// <seealso cref="PhysicsEvents.JointEvent.Threshold"/>
        /// <seealso cref="PhysicsEvents.JointThresholdEvent.IsEnter"/>
        /// <seealso cref="PhysicsEvents.JointThresholdEvent.IsExit"/>
        public interface IJointThresholdCallback
        {
            /// <summary>
            /// Callback event for a variable crossing its thresholds on a <see cref="PhysicsJoint"/> or <see cref="PhysicsConstraint"/>.
            /// </summary>
            void OnJointThreshold2D(JointThresholdEvent thresholdEvent);
        }
    }
}
