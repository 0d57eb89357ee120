/*
 * The check that the observer thread runs on a batch of weak handles to unloaded load contexts.
 * A context that has been collected has unloaded and its handle is freed. One still alive after
 * the collections it was given is a leak: when the diagnostics switch is on, the native leak
 * detection is run on it and a warning names it. Every handle in the batch is freed at the end.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Unity.Scripting;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal partial class LeakDetector
    {
        internal const string k_LeakDetectionSwitch = "AssemblyLoadContextLeakDetection";

        void ValidateHandlesAndRunAssemblyLoadContextLeakDetection(List<GCHandle> alcWeakHandles)
        {
            using (k_RunLeakDetectionMarker.Auto())
            {
                var alive = new List<GCHandle>();
                foreach (var weakHandle in alcWeakHandles)
                {
                    if (weakHandle.Target != null)
                        alive.Add(weakHandle);
                }

                Debug.Log($"Leak detection: {alcWeakHandles.Count - alive.Count} of {alcWeakHandles.Count} unloaded AssemblyLoadContext(s) collected");
                if (alive.Count > 0 && Debug.IsDiagnosticSwitchEnabled(k_LeakDetectionSwitch) && RunNativeLeakDetectionImmediately(alive))
                {
                    foreach (var weakHandle in alive)
                        Debug.LogWarning($"AssemblyLoadContext '{(weakHandle.Target as AssemblyLoadContext)?.Name}' is still alive {k_GcCollectsBeforeLeakCheckAttempt} full collections after it was unloaded");
                }

                foreach (var weakHandle in alcWeakHandles)
                    weakHandle.Free();
            }
        }
    }
}
