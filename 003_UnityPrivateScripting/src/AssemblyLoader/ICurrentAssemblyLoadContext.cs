/*
 * The engine-facing view of the load context that user code runs in: list its assemblies, load
 * into it from a path or a stream, tell user-code assemblies apart, and resolve names it lacks.
 * The scripting core sets Instance once at startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Unity.Scripting.AssemblyManagement
{
    internal interface ICurrentAssemblyLoadContext
    {
        [Obsolete("Set by the scripting core at startup; read it through the engine's assembly API.")]
        static ICurrentAssemblyLoadContext Instance { get; set; }

        IReadOnlyList<Assembly> GetLoadedAssemblies();
        Assembly LoadFromPath(string assemblyPath);
        Assembly LoadFromStream(Stream assemblyStream, Stream symbolsStream);
        bool IsAssemblyInUserCodeALC(Assembly assembly);
        event Func<AssemblyName, Assembly> AssemblyResolve;
    }
}
