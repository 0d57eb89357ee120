// Stand-in for the engine's 2D physics joints: each kind is a handle into one table that holds the
// joint's bodies, anchors and definition. Joints do not move their bodies here; after each step a
// joint whose world anchors are further apart than its force threshold reports a threshold event.
using System;
using System.Collections.Generic;

namespace UnityEngine.LowLevelPhysics2D
{
    public partial struct PhysicsJoint
    {
        internal enum JointType { Distance, Fixed, Hinge, Ignore, Relative, Slider, Wheel }

        internal sealed class Data
        {
            public int world;
            public JointType type;
            public object definition;
            public PhysicsBody bodyA, bodyB;
            public PhysicsTransform localAnchorA, localAnchorB;
            public float forceThreshold, distance;
            public PhysicsUserData userData;
            public object callbackTarget;
            public int ownerKey;
            public bool selectedDrawing;

            // Takes a joint kind's definition: its bodies, anchors and threshold, and a distance
            // joint's length.
            public void Apply(object definition)
            {
                switch (definition)
                {
                    case PhysicsDistanceJointDefinition d:
                        Apply(d, d.bodyA, d.bodyB, d.localAnchorA, d.localAnchorB, d.autoAnchorA, d.autoAnchorB, d.forceThreshold);
                        // This stub only records the length. Limits and other definition fields
                        // are kept but never act on the bodies, whereas the engine's joints hold
                        // their bodies to their definitions as the world steps.
                        distance = d.autoDistance ? separation : d.distance;
                        break;
                    case PhysicsFixedJointDefinition d: Apply(d, d.bodyA, d.bodyB, d.localAnchorA, d.localAnchorB, d.autoAnchorA, d.autoAnchorB, d.forceThreshold); break;
                    case PhysicsHingeJointDefinition d: Apply(d, d.bodyA, d.bodyB, d.localAnchorA, d.localAnchorB, d.autoAnchorA, d.autoAnchorB, d.forceThreshold); break;
                    case PhysicsIgnoreJointDefinition d: Apply(d, d.bodyA, d.bodyB, PhysicsTransform.identity, PhysicsTransform.identity, false, false, float.PositiveInfinity); break;
                    case PhysicsRelativeJointDefinition d: Apply(d, d.bodyA, d.bodyB, d.localAnchorA, d.localAnchorB, d.autoAnchorA, d.autoAnchorB, d.forceThreshold); break;
                    case PhysicsSliderJointDefinition d: Apply(d, d.bodyA, d.bodyB, d.localAnchorA, d.localAnchorB, d.autoAnchorA, d.autoAnchorB, d.forceThreshold); break;
                    case PhysicsWheelJointDefinition d: Apply(d, d.bodyA, d.bodyB, d.localAnchorA, d.localAnchorB, d.autoAnchorA, d.autoAnchorB, d.forceThreshold); break;
                }
            }

            // An auto anchor is placed at the other body's anchor point; an auto distance is the
            // anchors' separation.
            void Apply(object definition, PhysicsBody bodyA, PhysicsBody bodyB, PhysicsTransform anchorA, PhysicsTransform anchorB, bool autoAnchorA, bool autoAnchorB, float forceThreshold)
            {
                this.definition = definition;
                this.bodyA = bodyA;
                this.bodyB = bodyB;
                if (autoAnchorB && bodyA.isValid && bodyB.isValid)
                    anchorB.position = bodyB.transform.InverseTransformPoint(bodyA.transform.TransformPoint(anchorA.position));
                if (autoAnchorA && bodyA.isValid && bodyB.isValid)
                    anchorA.position = bodyA.transform.InverseTransformPoint(bodyB.transform.TransformPoint(anchorB.position));
                localAnchorA = anchorA;
                localAnchorB = anchorB;
                this.forceThreshold = forceThreshold;
            }

            public float separation => bodyA.isValid && bodyB.isValid
                ? (bodyA.transform.TransformPoint(localAnchorA.position) - bodyB.transform.TransformPoint(localAnchorB.position)).magnitude
                : 0f;
        }

        internal static readonly Dictionary<int, Data> s_Joints = new Dictionary<int, Data>();
        static int s_NextId;

        internal int m_Id;

        internal static int Create(PhysicsWorld world, JointType type, object definition)
        {
            if (!world.isValid)
                return 0;
            var data = new Data { world = world.m_Id, type = type };
            data.Apply(definition);
            if (!data.bodyA.isValid || !data.bodyB.isValid)
                return 0;
            s_Joints[++s_NextId] = data;
            return s_NextId;
        }

        internal static List<int> InWorld(int world) => Select(d => d.world == world);
        internal static List<int> OnBody(int body) => Select(d => d.bodyA.m_Id == body || d.bodyB.m_Id == body);

        static List<int> Select(Predicate<Data> match)
        {
            var ids = new List<int>();
            foreach (var pair in s_Joints)
                if (match(pair.Value))
                    ids.Add(pair.Key);
            return ids;
        }

        internal static bool Ignores(PhysicsBody a, PhysicsBody b)
        {
            foreach (var joint in s_Joints.Values)
                if (joint.type == JointType.Ignore && ((joint.bodyA == a && joint.bodyB == b) || (joint.bodyA == b && joint.bodyB == a)))
                    return true;
            return false;
        }

        internal static void SendThresholds(int world)
        {
            foreach (var id in InWorld(world))
            {
                var data = s_Joints[id];
                // Unlike the engine, whose threshold event compares the force the joint applies
                // against forceThreshold, this stub compares a distance: a distance joint's error
                // from its stored length, or for every other kind the separation between its two
                // world anchors.
                var stretch = data.type == JointType.Distance ? Mathf.Abs(data.separation - data.distance) : data.separation;
                if (stretch > data.forceThreshold && data.callbackTarget is PhysicsCallbacks.IJointThresholdCallback target)
                    target.OnJointThreshold2D(new PhysicsEvents.JointThresholdEvent { joint = new PhysicsJoint { m_Id = id } });
            }
        }

        public bool isValid => s_Joints.ContainsKey(m_Id);
        internal Data data => s_Joints[m_Id];
        public PhysicsBody bodyA => data.bodyA;
        public PhysicsBody bodyB => data.bodyB;
        public PhysicsTransform localAnchorA => data.localAnchorA;
        public PhysicsTransform localAnchorB => data.localAnchorB;
        public PhysicsUserData userData { get => data.userData; set => data.userData = value; }
        public object callbackTarget { get => data.callbackTarget; set => data.callbackTarget = value; }
        public bool selectedDrawing { get => data.selectedDrawing; set => data.selectedDrawing = value; }

        public int SetOwner(object owner) => data.ownerKey = PhysicsWorld.CreateOwnerKey(owner);

        public bool Destroy(int ownerKey) => isValid && (data.ownerKey == 0 || data.ownerKey == ownerKey) && s_Joints.Remove(m_Id);

        public void WakeBodies()
        {
            var a = bodyA;
            var b = bodyB;
            if (a.isValid) a.awake = true;
            if (b.isValid) b.awake = true;
        }

        public override string ToString() => isValid ? $"{data.type}Joint({m_Id})" : "PhysicsJoint(invalid)";
    }

    public partial struct PhysicsDistanceJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public PhysicsTransform localAnchorA, localAnchorB;
        public bool autoAnchorA, autoAnchorB, autoDistance;
        public float distance, minDistanceLimit, maxDistanceLimit, forceThreshold;
        public static PhysicsDistanceJointDefinition defaultDefinition => new PhysicsDistanceJointDefinition { localAnchorA = PhysicsTransform.identity, localAnchorB = PhysicsTransform.identity, distance = 1f, maxDistanceLimit = float.PositiveInfinity, forceThreshold = float.PositiveInfinity };
    }

    public partial struct PhysicsDistanceJoint
    {
        internal int m_Id;
        public static PhysicsDistanceJoint Create(PhysicsWorld world, PhysicsDistanceJointDefinition definition) => new PhysicsDistanceJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Distance, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsTransform localAnchorA => joint.localAnchorA;
        public PhysicsTransform localAnchorB => joint.localAnchorB;
        public float distance => joint.data.distance;
        public PhysicsDistanceJointDefinition definition { get => (PhysicsDistanceJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsDistanceJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsDistanceJoint(PhysicsJoint joint) => new PhysicsDistanceJoint { m_Id = joint.m_Id };
    }

    public partial struct PhysicsFixedJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public PhysicsTransform localAnchorA, localAnchorB;
        public bool autoAnchorA, autoAnchorB;
        public float forceThreshold;
        public static PhysicsFixedJointDefinition defaultDefinition => new PhysicsFixedJointDefinition { localAnchorA = PhysicsTransform.identity, localAnchorB = PhysicsTransform.identity, forceThreshold = float.PositiveInfinity };
    }

    public partial struct PhysicsFixedJoint
    {
        internal int m_Id;
        public static PhysicsFixedJoint Create(PhysicsWorld world, PhysicsFixedJointDefinition definition) => new PhysicsFixedJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Fixed, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsTransform localAnchorA => joint.localAnchorA;
        public PhysicsTransform localAnchorB => joint.localAnchorB;
        public PhysicsFixedJointDefinition definition { get => (PhysicsFixedJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsFixedJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsFixedJoint(PhysicsJoint joint) => new PhysicsFixedJoint { m_Id = joint.m_Id };
    }

    public partial struct PhysicsHingeJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public PhysicsTransform localAnchorA, localAnchorB;
        public bool autoAnchorA, autoAnchorB;
        public float lowerAngleLimit, upperAngleLimit, forceThreshold;
        public static PhysicsHingeJointDefinition defaultDefinition => new PhysicsHingeJointDefinition { localAnchorA = PhysicsTransform.identity, localAnchorB = PhysicsTransform.identity, forceThreshold = float.PositiveInfinity };
    }

    public partial struct PhysicsHingeJoint
    {
        internal int m_Id;
        public static PhysicsHingeJoint Create(PhysicsWorld world, PhysicsHingeJointDefinition definition) => new PhysicsHingeJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Hinge, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsTransform localAnchorA => joint.localAnchorA;
        public PhysicsTransform localAnchorB => joint.localAnchorB;
        public PhysicsHingeJointDefinition definition { get => (PhysicsHingeJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsHingeJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsHingeJoint(PhysicsJoint joint) => new PhysicsHingeJoint { m_Id = joint.m_Id };
    }

    public partial struct PhysicsIgnoreJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public static PhysicsIgnoreJointDefinition defaultDefinition => default;
    }

    public partial struct PhysicsIgnoreJoint
    {
        internal int m_Id;
        public static PhysicsIgnoreJoint Create(PhysicsWorld world, PhysicsIgnoreJointDefinition definition) => new PhysicsIgnoreJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Ignore, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsIgnoreJointDefinition definition { get => (PhysicsIgnoreJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsIgnoreJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsIgnoreJoint(PhysicsJoint joint) => new PhysicsIgnoreJoint { m_Id = joint.m_Id };
    }

    public partial struct PhysicsRelativeJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public PhysicsTransform localAnchorA, localAnchorB;
        public bool autoAnchorA, autoAnchorB;
        public float forceThreshold;
        public static PhysicsRelativeJointDefinition defaultDefinition => new PhysicsRelativeJointDefinition { localAnchorA = PhysicsTransform.identity, localAnchorB = PhysicsTransform.identity, forceThreshold = float.PositiveInfinity };
    }

    public partial struct PhysicsRelativeJoint
    {
        internal int m_Id;
        public static PhysicsRelativeJoint Create(PhysicsWorld world, PhysicsRelativeJointDefinition definition) => new PhysicsRelativeJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Relative, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsTransform localAnchorA => joint.localAnchorA;
        public PhysicsTransform localAnchorB => joint.localAnchorB;
        public PhysicsRelativeJointDefinition definition { get => (PhysicsRelativeJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsRelativeJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsRelativeJoint(PhysicsJoint joint) => new PhysicsRelativeJoint { m_Id = joint.m_Id };
    }

    public partial struct PhysicsSliderJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public PhysicsTransform localAnchorA, localAnchorB;
        public bool autoAnchorA, autoAnchorB, autoAxis;
        public float lowerTranslationLimit, upperTranslationLimit, forceThreshold;
        public static PhysicsSliderJointDefinition defaultDefinition => new PhysicsSliderJointDefinition { localAnchorA = PhysicsTransform.identity, localAnchorB = PhysicsTransform.identity, forceThreshold = float.PositiveInfinity };
    }

    public partial struct PhysicsSliderJoint
    {
        internal int m_Id;
        public static PhysicsSliderJoint Create(PhysicsWorld world, PhysicsSliderJointDefinition definition) => new PhysicsSliderJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Slider, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsTransform localAnchorA => joint.localAnchorA;
        public PhysicsTransform localAnchorB => joint.localAnchorB;
        public PhysicsSliderJointDefinition definition { get => (PhysicsSliderJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsSliderJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsSliderJoint(PhysicsJoint joint) => new PhysicsSliderJoint { m_Id = joint.m_Id };
    }

    public partial struct PhysicsWheelJointDefinition
    {
        public PhysicsBody bodyA, bodyB;
        public PhysicsTransform localAnchorA, localAnchorB;
        public bool autoAnchorA, autoAnchorB, autoAxis;
        public float lowerTranslationLimit, upperTranslationLimit, forceThreshold;
        public static PhysicsWheelJointDefinition defaultDefinition => new PhysicsWheelJointDefinition { localAnchorA = PhysicsTransform.identity, localAnchorB = PhysicsTransform.identity, forceThreshold = float.PositiveInfinity };
    }

    public partial struct PhysicsWheelJoint
    {
        internal int m_Id;
        public static PhysicsWheelJoint Create(PhysicsWorld world, PhysicsWheelJointDefinition definition) => new PhysicsWheelJoint { m_Id = PhysicsJoint.Create(world, PhysicsJoint.JointType.Wheel, definition) };
        PhysicsJoint joint => this;
        public bool isValid => joint.isValid;
        public PhysicsBody bodyA => joint.bodyA;
        public PhysicsBody bodyB => joint.bodyB;
        public PhysicsTransform localAnchorA => joint.localAnchorA;
        public PhysicsTransform localAnchorB => joint.localAnchorB;
        public PhysicsWheelJointDefinition definition { get => (PhysicsWheelJointDefinition)joint.data.definition; set => joint.data.Apply(value); }
        public static implicit operator PhysicsJoint(PhysicsWheelJoint joint) => new PhysicsJoint { m_Id = joint.m_Id };
        public static explicit operator PhysicsWheelJoint(PhysicsJoint joint) => new PhysicsWheelJoint { m_Id = joint.m_Id };
    }
}
