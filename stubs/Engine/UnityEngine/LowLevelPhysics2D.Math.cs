// Stand-in for the engine's 2D physics API: the mapping between 3D transforms and a world's
// transform plane. XY (and Hybrid) keep x and y and ignore z. CarrierYZ carries world space by the
// world's custom fromCustom matrix into a space read as XY; without one it swaps x and z, so z and y
// become the 2D x and y and x is ignored. A rotation's 2D angle is that of its x axis in the plane.
using System;

namespace UnityEngine.LowLevelPhysics2D
{
    public static partial class PhysicsMath
    {
        static bool IsYZ(PhysicsWorld.TransformPlane plane) => plane == PhysicsWorld.TransformPlane.CarrierYZ;

        // The matrix that carries world space into the space read as XY: the custom plane's when the
        // world sets one, else the swap of x and z for CarrierYZ, else identity.
        static Matrix4x4 ToPlane(PhysicsWorld.TransformPlane plane, in PhysicsWorld.TransformPlaneCustom custom) =>
            !IsYZ(plane) ? Matrix4x4.identity
            : custom.fromCustom != Matrix4x4.zero ? custom.fromCustom
            : new Matrix4x4 { m02 = 1f, m11 = 1f, m20 = 1f, m33 = 1f };

        public static Vector2 ToPosition2D(Vector3 position, PhysicsWorld.TransformPlane plane) => ToPosition2D(position, plane, default);

        public static Vector2 ToPosition2D(Vector3 position, PhysicsWorld.TransformPlane plane, in PhysicsWorld.TransformPlaneCustom custom) =>
            ToPlane(plane, custom).MultiplyPoint3x4(position);

        /// <summary>The 3D position of a 2D one, plus the offset along the plane's ignored axis.</summary>
        public static Vector3 ToPosition3D(Vector2 position, Vector3 ignoredAxisOffset, PhysicsWorld.TransformPlane plane) =>
            (IsYZ(plane) ? new Vector3(0f, position.y, position.x) : new Vector3(position.x, position.y, 0f)) + ignoredAxisOffset;

        /// <summary>The component of the position on the plane's ignored axis.</summary>
        public static float GetTranslationIgnoredAxis(Vector3 position, PhysicsWorld.TransformPlane plane) => IsYZ(plane) ? position.x : position.z;

        /// <summary>The unit vector along the plane's ignored axis.</summary>
        public static Vector3 GetTranslationIgnoredAxes(PhysicsWorld.TransformPlane plane) => IsYZ(plane) ? Vector3.right : Vector3.forward;

        /// <summary>Reorders the vector so x and y are its in-plane components and z the ignored one (and back).</summary>
        public static Vector3 Swizzle(Vector3 value, PhysicsWorld.TransformPlane plane) => IsYZ(plane) ? new Vector3(value.z, value.y, value.x) : value;

        public static float ToRotation2D(Quaternion rotation, PhysicsWorld.TransformPlane plane) => ToRotation2D(rotation, plane, default);

        /// <summary>The angle, in radians, of the rotation's x axis within the plane.</summary>
        public static float ToRotation2D(Quaternion rotation, PhysicsWorld.TransformPlane plane, in PhysicsWorld.TransformPlaneCustom custom)
        {
            var axis = ToPlane(plane, custom).MultiplyVector(rotation * Vector3.right);
            return MathF.Atan2(axis.y, axis.x);
        }

        /// <summary>The rotation whose x axis lies in the plane at the angle in radians; the inverse of ToRotation2D.</summary>
        public static Quaternion ToRotationFast3D(float radians, PhysicsWorld.TransformPlane plane) => IsYZ(plane)
            ? Quaternion.AngleAxis(radians * Mathf.Rad2Deg, Normal(plane)) * Quaternion.AngleAxis(-90f, Vector3.up)
            : Quaternion.AngleAxis(radians * Mathf.Rad2Deg, Normal(plane));

        /// <summary>The rotation turned about the plane's normal until its 2D angle is the one given, keeping its tilt out of the plane.</summary>
        public static Quaternion ToRotationSlow3D(float radians, Quaternion rotation, PhysicsWorld.TransformPlane plane) =>
            Quaternion.AngleAxis((radians - ToRotation2D(rotation, plane)) * Mathf.Rad2Deg, Normal(plane)) * rotation;

        // The axis a positive 2D angle turns about: z for XY, and -x for CarrierYZ, whose 2D axes are z then y.
        static Vector3 Normal(PhysicsWorld.TransformPlane plane) => IsYZ(plane) ? -Vector3.right : Vector3.forward;

        /// <summary>
        /// The matrix from the local plane matrix into the anchor's 2D frame: the anchor counts by
        /// its in-plane position and rotation only, as a body posed from it does. False when the
        /// anchor has no in-plane direction or the result is not finite.
        /// </summary>
        public static bool TryGetRelativeMatrix2D(ref Matrix4x4 anchorPlane, ref Matrix4x4 localPlane, PhysicsWorld.TransformPlane plane,
            ref PhysicsWorld.TransformPlaneCustom custom, ref Matrix4x4 relative)
        {
            var toPlane = ToPlane(plane, custom);
            Matrix4x4 anchor = toPlane * anchorPlane, local = toPlane * localPlane;

            var axis = new Vector2(anchor.m00, anchor.m10);
            if (axis.sqrMagnitude < 1e-12f)
                return false;
            var body = Matrix4x4.TRS(new Vector3(anchor.m03, anchor.m13, 0f),
                Quaternion.AngleAxis(MathF.Atan2(axis.y, axis.x) * Mathf.Rad2Deg, Vector3.forward), Vector3.one);
            var result = body.inverse * local;
            for (var i = 0; i < 16; i++)
                if (!float.IsFinite(result[i]))
                    return false;
            relative = result;
            return true;
        }
    }
}
