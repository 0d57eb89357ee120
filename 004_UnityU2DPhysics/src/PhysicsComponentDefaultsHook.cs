/*
 * Holds one static delegate slot that stays null until assigned, so callers should invoke it with
 * a null check.
 */
using System;
using Unity.Scripting.LifecycleManagement;
using UnityEngine;

namespace Unity.U2D.Physics
{
    // Optional delegate installed from elsewhere to apply defaults to a
    // component. [NoAutoStaticsCleanup] keeps it from being cleared by
    // automatic static-field resets.
    internal static class PhysicsComponentDefaultsHook
    {
        [NoAutoStaticsCleanup]
        internal static Action<Component> apply;
    }
}
