/*
 * The logging and diagnostics services that the scripting core asks of the native layer.
 */
using System;
using System.Collections.Generic;

namespace Unity.Scripting
{
    internal interface IScriptingCoreDebug
    {
        bool IsDiagnosticSwitchEnabled(string name);
        void Log(string message);
        void LogWarning(string message);
        int LogStickyWarning(string message);
        void RemoveStickyLog(int identifier);
        void LogError(string message);
        void LogException(Exception exception);
        void Assert(bool condition);
        void AssertMsg(bool condition, string message);
        bool RunAssemblyLoadContextLeakDetection(List<IntPtr> assemblyLoadContextWeakHandles);
    }

    /// <summary>
    /// Shows problems found while validating user assemblies until Clear removes them.
    /// </summary>
    internal interface IUserAssemblyValidationReporter
    {
        void Report(string assemblyName, string assemblyPath, string message);
        void Clear();
    }
}
