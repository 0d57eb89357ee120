// Stand-in for the engine's 2D physics API: a rotation kept as its unit direction (cosine, sine) and
// a transform of a position and a rotation, with the point and transform products the part calls.
using System;

namespace UnityEngine.LowLevelPhysics2D
{
    public partial struct PhysicsRotate
    {
        public Vector2 direction;

        public static PhysicsRotate identity => new PhysicsRotate { direction = new Vector2(1f, 0f) };
        public static PhysicsRotate FromRadians(float radians) => new PhysicsRotate { direction = new Vector2(MathF.Cos(radians), MathF.Sin(radians)) };
        public float radians => MathF.Atan2(direction.y, direction.x);
        public float degrees => radians * Mathf.Rad2Deg;
        public bool isValid => MathF.Abs(direction.sqrMagnitude - 1f) < 1e-4f;
        public PhysicsRotate Normalized() => new PhysicsRotate { direction = direction.normalized };
        internal Vector2 Rotate(Vector2 v) => new Vector2(direction.x * v.x - direction.y * v.y, direction.y * v.x + direction.x * v.y);
        internal Vector2 InverseRotate(Vector2 v) => new Vector2(direction.x * v.x + direction.y * v.y, -direction.y * v.x + direction.x * v.y);
    }

    public partial struct PhysicsTransform
    {
        public Vector2 position;
        public PhysicsRotate rotation;

        public static PhysicsTransform identity => new PhysicsTransform { rotation = PhysicsRotate.identity };
        public Vector2 TransformPoint(Vector2 point) => rotation.Rotate(point) + position;
        public Vector2 InverseTransformPoint(Vector2 point) => rotation.InverseRotate(point - position);
        public PhysicsTransform MultiplyTransform(PhysicsTransform other) => new PhysicsTransform
        {
            position = TransformPoint(other.position),
            rotation = PhysicsRotate.FromRadians(rotation.radians + other.rotation.radians),
        };
    }
}
