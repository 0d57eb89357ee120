/*
 * Tracks weak GC handles to unloaded assembly load contexts and checks them for leaks once enough
 * full collections have passed. Queuing records each handle with the current max-generation
 * collection count and starts a background observer thread if none is running. The thread polls
 * once a second, moves handles whose count has advanced by at least five into a batch, and hands
 * that batch to ValidateHandlesAndRunAssemblyLoadContextLeakDetection outside the lock. The thread
 * exits when the list empties or when Dispose signals it, and Dispose then frees every handle
 * still queued.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Unity.Scripting;
using Unity.Scripting.Profiling;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal partial class LeakDetector : IDisposable
    {
        // How many GC runs we need to let pass between at minimum profiling ALC for leaks. We have seen that often times it takes 2-3 runs for unloadability to resolve,
        // we expect a fully done editor run to take like 30 full gcs. So by running this after 5 we're going to be doing it a handful of times which should be acceptable
        private const int k_GcCollectsBeforeLeakCheckAttempt = 5;

        /// <summary>
        /// GCCount is the max-generation collection count taken when the handle was queued, the
        /// baseline for the five-collection wait.
        /// </summary>
        private record struct AlcCheckData(GCHandle WeakHandle, int GCCount);

        static readonly ProfilerMarker k_RunLeakDetectionMarker = new("RunAlcLeakDetection");

        /// <summary>
        /// Shared by callers and the observer thread, and also the lock object that guards it and
        /// the running flag.
        /// </summary>
        List<AlcCheckData> _alcCheckDatas = new();

        Thread _gcObserverThread;
        AutoResetEvent _gcObserverThreadExitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Cleared by Dispose, or by the thread when nothing is queued; Queue checks it under the
        /// lock to decide whether to start a new thread.
        /// </summary>
        bool _gcObserverThreadRunning = false;

        public void Dispose()
        {
            // Order matters: clear the flag, wake the thread, then join, so the thread has stopped
            // before the handles it reads are freed.
            _gcObserverThreadRunning = false;
            // Making sure the thread is not sleeping and waiting for gcs
            _gcObserverThreadExitEvent.Set();
            _gcObserverThread?.Join();
            _gcObserverThread = null;

            // Freeing all weak handles to make sure if we are getting an assembly reload this object living on won't hold on to the old ALC handles as they
            // will be obsolete
            foreach (var alcCheckData in _alcCheckDatas)
            {
                // Only handles still waiting are freed here; handles already moved into a batch
                // have left the list.
                alcCheckData.WeakHandle.Free();
            }
            _alcCheckDatas.Clear();
        }

        /// <summary>
        /// Converts each handle to a pointer and asks native code straight away, with no collection
        /// wait; the handles are neither queued nor freed.
        /// </summary>
        public bool RunNativeLeakDetectionImmediately(List<GCHandle> alcWeakHandles)
        {
            var alcWeakHandlePointers = new List<IntPtr>();
            foreach (var alcWeakHandle in alcWeakHandles)
            {
                alcWeakHandlePointers.Add(GCHandle.ToIntPtr(alcWeakHandle));
            }
            return Debug.RunAssemblyLoadContextLeakDetection(alcWeakHandlePointers);
        }

        public void QueueAssemblyLoadContextForLeakDetection(List<GCHandle> alcHandles)
        {
            // Read once before the lock, so every handle in one call shares the same baseline.
            var gcCount = System.GC.CollectionCount(GC.MaxGeneration);
            lock (_alcCheckDatas)
            {
                foreach (var weakHandle in alcHandles)
                {
                    _alcCheckDatas.Add(new AlcCheckData(weakHandle, gcCount));
                }

                // While not currently the case, WaitForFullGCThread could exit immediately, and we could otherwise not restart it.
                // So we need to check a bool to know if there needs to be a new thread, and we are taking the list lock as this bool
                // is released with the lock of the list.
                if (_gcObserverThread == null || !_gcObserverThreadRunning)
                {
                    _gcObserverThreadRunning = true;
                    _gcObserverThread = new Thread(WaitForFullGCThread);
                    _gcObserverThread.Name = "Profiling.GCNotificatons";
                    _gcObserverThread.Start();
                }
            }
        }

        void WaitForFullGCThread()
        {
            while (_gcObserverThreadRunning)
            {
                // Returns true only when Dispose sets the exit event; otherwise it times out after
                // one second and the loop polls again.
                if (_gcObserverThreadExitEvent.WaitOne(1000))
                {
                    break;
                }

                lock (_alcCheckDatas)
                {
                    // With nothing queued the flag is cleared under the lock, so a concurrent
                    // Queue either adds first or sees the flag false and starts a new thread.
                    if (_alcCheckDatas.Count == 0)
                    {
                        _gcObserverThreadRunning = false;
                        break;
                    }
                }
                var currentGCCount = System.GC.CollectionCount(GC.MaxGeneration);

                List<GCHandle> readyForLeakCheck = null;

                lock (_alcCheckDatas)
                {
                    for (var i = 0; i < _alcCheckDatas.Count;)
                    {
                        var alcCheckData = _alcCheckDatas[i];
                        // Each time the GC collects, we increment a count. We only want to check for unloaded ALCs every k_GcCollectsBeforeLeakCheckAttempt times, as it can take
                        // any number (depending on how big the GC spaces are, how many objects are live, ...) GC collections for the alcs to be actually unloaded.
                        // Checking whether they are unloaded before that just wastes time.
                        if (currentGCCount - alcCheckData.GCCount < k_GcCollectsBeforeLeakCheckAttempt)
                        {
                            // The index advances only on a skip, because RemoveAt shifts the next
                            // entry into slot i.
                            i++;
                            continue;
                        }

                        if (readyForLeakCheck == null)
                        {
                            readyForLeakCheck = new List<GCHandle>();
                        }

                        readyForLeakCheck.Add(alcCheckData.WeakHandle);
                        _alcCheckDatas.RemoveAt(i);
                    }
                }

                if (readyForLeakCheck != null)
                {
                    // Runs outside the lock so Queue callers are not blocked while detection runs.
                    ValidateHandlesAndRunAssemblyLoadContextLeakDetection(readyForLeakCheck);
                }
            }
        }
    }
}
