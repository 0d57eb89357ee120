/*
 * What the scripting core asks of the startup JIT warm-up around each batch of assembly loads:
 * BeginBatch before the loads, EndBatch with the loaded assemblies after them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Unity.Private.Scripting.StartupJit
{
    internal interface IStartupJitWarmup : IDisposable
    {
        void BeginBatch();
        void EndBatch(IReadOnlyList<Assembly> assemblies);
        void DiscardPending();
        void StopRecording(bool waitForSave);
    }
}
