/*
 * Helpers that keep physics components out of the callback-target role, and a marker attribute
 * that PhysicsPose carries. Because Inherited is false, the attribute stays on the marked class
 * itself.
 */
using System;
using UnityEngine;

namespace Unity.U2D.Physics
{
    internal static class PhysicsCallbackTarget
    {
        // A physics component receives callbacks rather than handling them, so it is never
        // a valid callback target.
        public static bool IsPackageComponent(MonoBehaviour component) => component is PhysicsPose or PhysicsArea or PhysicsConstraint or PhysicsSimulation;

        // Returns the assigned target unless it is a physics component, in which case
        // nothing is dispatched to it.
        public static MonoBehaviour Dispatchable(MonoBehaviour assigned)
            => assigned == null || !IsPackageComponent(assigned) ? assigned : null;
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PhysicsCustomPropertiesAttribute : Attribute
    {
    }
}
