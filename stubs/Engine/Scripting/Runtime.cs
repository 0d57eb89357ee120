// Stand-in for the native scripting runtime and the engine's Unity.Scripting API that the managed
// scripting core calls: logging prints to the console (sticky warnings stay listed until removed),
// a diagnostics switch is read from the UNITY_DIAGNOSTIC_SWITCHES setting (names separated by commas),
// leak detection reports which weakly held load contexts are still alive, and a core string slot
// receives a UTF-8 copy of the text.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Scripting
{
    public static unsafe class LowLevel
    {
        /// <summary>
        /// The core string is a pointer-sized slot; it receives a UTF-8 copy that the host frees
        /// with Marshal.FreeCoTaskMem.
        /// </summary>
        public static void AssignStringToCoreStringAsPtr(string value, IntPtr dstAsCoreStringPtr)
        {
            *(IntPtr*)dstAsCoreStringPtr = Marshal.StringToCoTaskMemUTF8(value);
        }

        public static class Diagnostics
        {
            public static bool IsDiagnosticSwitchEnabled(string name)
            {
                var setting = Environment.GetEnvironmentVariable("UNITY_DIAGNOSTIC_SWITCHES") ?? "";
                return Array.IndexOf(setting.Split(',', StringSplitOptions.TrimEntries), name) >= 0;
            }

            /// <summary>
            /// Each pointer is a weak GCHandle to a load context; the result tells whether any of
            /// them is still alive. The caller names the leaked contexts in its own warning.
            /// </summary>
            public static bool RunAssemblyLoadContextLeakDetection(List<IntPtr> assemblyLoadContextWeakHandles)
            {
                foreach (var pointer in assemblyLoadContextWeakHandles)
                {
                    if (GCHandle.FromIntPtr(pointer).Target != null)
                        return true;
                }
                return false;
            }
        }

        public static class Logging
        {
            static readonly Dictionary<int, string> s_StickyLogs = new();
            static int s_NextStickyIdentifier = 1;

            /// <summary>
            /// The sticky warnings shown now, by identifier.
            /// </summary>
            public static IReadOnlyDictionary<int, string> StickyLogs
            {
                get { lock (s_StickyLogs) return new Dictionary<int, string>(s_StickyLogs); }
            }

            public static void Log(string message) => Console.WriteLine($"[Log] {message}");
            public static void LogWarning(string message) => Console.WriteLine($"[Warning] {message}");
            public static void LogError(string message) => Console.WriteLine($"[Error] {message}");
            public static void LogException(Exception exception) => Console.WriteLine($"[Exception] {exception.GetType().Name}: {exception.Message}");
            public static void LogExceptionFatal(Exception exception) => Console.WriteLine($"[Fatal] {exception.GetType().Name}: {exception.Message}");

            public static int LogStickyWarning(string message)
            {
                lock (s_StickyLogs)
                {
                    var identifier = s_NextStickyIdentifier++;
                    s_StickyLogs[identifier] = message;
                    Console.WriteLine($"[Sticky warning {identifier}] {message}");
                    return identifier;
                }
            }

            public static void RemoveStickyLog(int identifier)
            {
                lock (s_StickyLogs)
                {
                    if (s_StickyLogs.Remove(identifier))
                        Console.WriteLine($"[Sticky warning {identifier} removed]");
                }
            }
        }
    }

    /// <summary>
    /// The engine's logging and diagnostics entry points, passed to the native layer.
    /// </summary>
    public static class Debug
    {
        public static void Log(string message) => LowLevel.Logging.Log(message);
        public static void LogWarning(string message) => LowLevel.Logging.LogWarning(message);
        public static void LogError(string message) => LowLevel.Logging.LogError(message);
        public static int LogStickyWarning(string message) => LowLevel.Logging.LogStickyWarning(message);
        public static void RemoveStickyLog(int identifier) => LowLevel.Logging.RemoveStickyLog(identifier);
        public static bool IsDiagnosticSwitchEnabled(string name) => LowLevel.Diagnostics.IsDiagnosticSwitchEnabled(name);
        public static bool RunAssemblyLoadContextLeakDetection(List<IntPtr> assemblyLoadContextWeakHandles) =>
            LowLevel.Diagnostics.RunAssemblyLoadContextLeakDetection(assemblyLoadContextWeakHandles);
    }
}

namespace Unity.Scripting.Profiling
{
    /// <summary>
    /// A named profiler sample; with no profiler attached its scope does nothing.
    /// </summary>
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }
        public AutoScope Auto() => default;
        public readonly struct AutoScope : IDisposable { public void Dispose() { } }
    }
}
