/*
 * Remaps the transforms a physics world writes to when that world's transform plane changes, so
 * objects keep their 2D pose in the new plane. A static handler is attached to
 * PhysicsEvents.WorldTransformPlaneChange at subsystem registration and detached on code
 * unloading. When the event fires, the world's owned transforms and all their ancestors are
 * gathered into one TransformAccessArray. A parallel transform job then rewrites each local
 * position, scale and rotation, and it is completed before the handler returns.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using Unity.Profiling;
using Unity.Scripting.LifecycleManagement;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.U2D.Physics
{
    internal static class PhysicsTransformPlaneCorrector
    {
        static readonly ProfilerMarker s_ProfilerMarker = new ProfilerMarker("PhysicsCore2D.TransformPlaneCorrection");

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void RuntimeInitialize() { Subscribe(); }

        [NoAutoStaticsCleanup]
        static PhysicsEvents.WorldTransformPlaneChangeEventHandler s_OnWorldTransformPlaneChangeHandler;

        static void Subscribe()
        {
            // The delegate is created once and kept so that the same instance can later be removed
            // from the event.
            if (s_OnWorldTransformPlaneChangeHandler == null)
                s_OnWorldTransformPlaneChangeHandler = OnWorldTransformPlaneChange;

            // Removing first keeps the handler from being attached twice when Subscribe runs
            // again.
            Unsubscribe();
            PhysicsEvents.WorldTransformPlaneChange += s_OnWorldTransformPlaneChangeHandler;
        }

        [OnCodeUnloading]
        static void OnCodeUnloading() { Unsubscribe(); }

        static void Unsubscribe()
        {
            PhysicsEvents.WorldTransformPlaneChange -= s_OnWorldTransformPlaneChangeHandler;
        }

        static void OnWorldTransformPlaneChange(PhysicsWorld world, PhysicsWorld.TransformPlane oldPlane, PhysicsWorld.TransformPlane newPlane)
        {
            // Changes to or from Hybrid are left untouched.
            if (oldPlane == PhysicsWorld.TransformPlane.Hybrid || newPlane == PhysicsWorld.TransformPlane.Hybrid)
                return;

            if (!world.isValid)
                return;

            var transformWriteMode = world.transformWriteMode;
            if (transformWriteMode == PhysicsWorld.TransformWriteMode.NoTransformWrite)
                return;

            using var marker = s_ProfilerMarker.Auto();

            // The array is disposed by using when the handler returns, which is after the job has
            // completed.
            using var transforms = world.GetOwnedTransforms();
            if (transforms.length == 0)
                return;
            // The job rewrites local values, so each ancestor up to the root is added too; a
            // parent left in the old plane would otherwise place its remapped children
            // inconsistently.
            AddAncestors(transforms);

            // Interpolated write mode picks the slower rotation conversion, which also receives
            // the original 3D rotation.
            var slow = transformWriteMode == PhysicsWorld.TransformWriteMode.SynchronizeTransformInterpolated;
            var job = new SwizzleJob
            {
                oldPlane = oldPlane,
                newPlane = newPlane,
                slow = slow,
            };
            // Complete blocks until every transform is processed, so the array is not disposed
            // while the job still uses it.
            job.Schedule(transforms).Complete();
        }

        static void AddAncestors(TransformAccessArray transforms)
        {
            // seen starts with every owned transform, so an owned transform reached as a parent is
            // not added again, and an ancestor shared by several children is added once.
            var seen = new HashSet<Transform>();
            for (int i = 0; i < transforms.length; i++)
                seen.Add(transforms[i]);

            // transforms.length is read on each pass, so parents appended here are visited too;
            // their own parents are already in seen, so the inner loop stops at once.
            for (int i = 0; i < transforms.length; i++)
            {
                var transform = transforms[i];
                if (transform == null)
                    continue;

                // seen.Add returns false for a transform already present, which ends the walk at
                // the first known ancestor.
                for (var parent = transform.parent; parent != null && seen.Add(parent); parent = parent.parent)
                    transforms.Add(parent);
            }
        }

        /// <summary>
        /// Keeps the 2D coordinates of value in oldPlane and its component on oldPlane's ignored
        /// axis, then rebuilds the vector in newPlane with that component moved onto newPlane's
        /// ignored axis.
        /// </summary>
        static Vector3 Swizzle(Vector3 value, PhysicsWorld.TransformPlane oldPlane, PhysicsWorld.TransformPlane newPlane)
        {
            var position2D = PhysicsMath.ToPosition2D(value, oldPlane);
            var ignoredAxisValue = PhysicsMath.GetTranslationIgnoredAxis(value, oldPlane);
            var ignoredAxes = PhysicsMath.GetTranslationIgnoredAxes(newPlane);
            var ignoredAxisOffset = ignoredAxes * ignoredAxisValue;
            return PhysicsMath.ToPosition3D(position2D, ignoredAxisOffset, newPlane);
        }

        /// <summary>
        /// Runs once per transform in the array; scale goes through the same axis mapping as
        /// position so each component follows its axis.
        /// </summary>
        internal struct SwizzleJob : IJobParallelForTransform
        {
            [ReadOnly]
            public PhysicsWorld.TransformPlane oldPlane;

            [ReadOnly]
            public PhysicsWorld.TransformPlane newPlane;

            [ReadOnly]
            public bool slow;

            public void Execute(int index, TransformAccess transformAccess)
            {
                if (!transformAccess.isValid)
                    return;

                // The rotation is read before any writes so the slow conversion gets the untouched
                // original.
                var localRotation = transformAccess.localRotation;
                transformAccess.localPosition = Swizzle(transformAccess.localPosition, oldPlane, newPlane);
                transformAccess.localScale = Swizzle(transformAccess.localScale, oldPlane, newPlane);

                var rotation = PhysicsMath.ToRotation2D(localRotation, oldPlane);
                transformAccess.localRotation = slow
                    ? PhysicsMath.ToRotationSlow3D(rotation, localRotation, newPlane)
                    : PhysicsMath.ToRotationFast3D(rotation, newPlane);
            }
        }
    }
}
