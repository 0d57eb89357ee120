/*
 * Extension helpers for load contexts: GetOrLoadFromAssemblyPath checks its arguments, then
 * returns an assembly already loaded under that name or force-loads it from the path. Both Unload
 * overloads do nothing once the weakly held context has been collected.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal static class UnityAssemblyLoadContextExtensions
    {
        public static Assembly GetOrLoadFromAssemblyPath(this UnityAssemblyLoadContextWrapper unityAssemblyLoadContextWrapper, string assemblyPath, AssemblyName assemblyName)
        {
            if (!Path.IsPathFullyQualified(assemblyPath))
            {
                throw new ArgumentException("Assembly path must be fully qualified. Assembly path: " + assemblyPath);
            }

            if (assemblyName == null)
            {
                throw new ArgumentException("Assembly name could not be determined from assembly path. Assembly path: " + assemblyPath, nameof(assemblyPath));
            }

            // The lookup is by name, not by path, so a different path with a matching name returns
            // the assembly already loaded.
            if (unityAssemblyLoadContextWrapper.TryGetLoadedAssembly(assemblyName, out var loadedAssembly))
            {
                return loadedAssembly;
            }

            return unityAssemblyLoadContextWrapper.ForceLoadIntoAlcFromPath(assemblyPath);
        }

        internal static void Unload(this WeakReference<AssemblyLoadContext> assemblyLoadContext)
        {
            if (!assemblyLoadContext.TryGetTarget(out var target))
            {
                return;
            }
            target.Unload();
        }

        internal static void Unload(this WeakReference<UnityAssemblyLoadContextWrapper> assemblyLoadContext)
        {
            if (!assemblyLoadContext.TryGetTarget(out var target))
            {
                return;
            }
            
            // Guarded by IsUnloading, so a wrapper that is already unloading is not unloaded
            // again; the plain AssemblyLoadContext overload has no such check.
            if (!target.IsUnloading)
            {
                target.Unload();
            }
        }
    }
}
