/*
 * Implements IScriptingCoreDebug by passing diagnostic switch queries, log messages, sticky
 * warnings and leak detection through to the native layer aliased as NativeSupport.
 */
using System;
using System.Collections.Generic;
using Unity.Scripting;
using NativeSupport = Unity.Scripting.LowLevel;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal class ScriptingCoreDebug : IScriptingCoreDebug
    {
        public bool IsDiagnosticSwitchEnabled(string name)
        {
            return NativeSupport.Diagnostics.IsDiagnosticSwitchEnabled(name);
        }

        public void Log(string message)
        {
            NativeSupport.Logging.Log(message);
        }

        public void LogWarning(string message)
        {
            NativeSupport.Logging.LogWarning(message);
        }

        /// <summary>
        /// Returns the identifier that RemoveStickyLog later takes to remove this warning.
        /// </summary>
        public int LogStickyWarning(string message)
        {
            return NativeSupport.Logging.LogStickyWarning(message);
        }

        public void RemoveStickyLog(int identifier)
        {
            NativeSupport.Logging.RemoveStickyLog(identifier);
        }

        public void LogError(string message)
        {
            NativeSupport.Logging.LogError(message);
        }

        public void LogException(Exception exception)
        {
            NativeSupport.Logging.LogException(exception);
        }

        public void Assert(bool condition)
        {
        }

        public void AssertMsg(bool condition, string message)
        {
        }

        /// <summary>
        /// Takes weak handle pointers such as those built by
        /// LeakDetector.RunNativeLeakDetectionImmediately, and returns the native result as it is.
        /// </summary>
        public bool RunAssemblyLoadContextLeakDetection(List<IntPtr> assemblyLoadContextWeakHandles)
        {
            return NativeSupport.Diagnostics.RunAssemblyLoadContextLeakDetection(assemblyLoadContextWeakHandles);
        }
    }
}
