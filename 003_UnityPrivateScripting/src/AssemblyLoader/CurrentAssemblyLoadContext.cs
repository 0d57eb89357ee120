/*
 * Implements ICurrentAssemblyLoadContext on top of the runtime's contextual reflection context,
 * treating a null context, or Default's own, as UnityAssemblyLoadContextWrapper.Default. Loads
 * from a path or a stream, and AssemblyResolve subscriptions, go through
 * TryGetCurrentUnityAssemblyLoadContextWrapper to reach the wrapper that owns the current context.
 * When the current context is some other AssemblyLoadContext, loads log an error and then use that
 * context anyway, while event add and remove do nothing. GetLoadedAssemblies walks from the
 * current context up through parent wrappers, collecting assemblies until it reaches the Default
 * context or an unknown one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Unity.Scripting;
using Unity.Scripting.AssemblyManagement;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal class CurrentAssemblyLoadContext : ICurrentAssemblyLoadContext
    {
        internal static void Initialize()
        {
#pragma warning disable CS0618
            if (ICurrentAssemblyLoadContext.Instance == null)
#pragma warning restore CS0618
            {
#pragma warning disable CS0618
                ICurrentAssemblyLoadContext.Instance = new CurrentAssemblyLoadContext();
#pragma warning restore CS0618
            }
        }

        public IReadOnlyList<Assembly> GetLoadedAssemblies()
        {
            List<Assembly> assemblies = new();

            // A null contextual reflection context means no context was entered, so the walk
            // starts at the Default wrapper's underlying context.
            object context = AssemblyLoadContext.CurrentContextualReflectionContext == null ? UnityAssemblyLoadContextWrapper.Default.UnderlyingAssemblyLoadContext : AssemblyLoadContext.CurrentContextualReflectionContext;
            // Example: an inner context of wrapper A, whose ParentContext is wrapper B, whose
            // ParentContext is Default's underlying context, yields A's assemblies, then B's, then
            // Default's. The result lists the nearest context first and keeps duplicates.
            while (context != null)
            {
                // An inner context is first swapped for its owning wrapper so that the next check
                // can read its assemblies and parent.
                if (context is UnityAssemblyLoadContextWrapper.UnityAssemblyLoadContext innerContext)
                {
                    context = innerContext.UnityAssemblyLoadContextWrapper;
                }

                if (context is UnityAssemblyLoadContextWrapper unityAssemblyLoadContextWrapper)
                {
                    assemblies.AddRange(unityAssemblyLoadContextWrapper.Assemblies);
                    context = unityAssemblyLoadContextWrapper.ParentContext;
                }
                else if (context == UnityAssemblyLoadContextWrapper.Default.UnderlyingAssemblyLoadContext)
                {
                    assemblies.AddRange(UnityAssemblyLoadContextWrapper.Default.Assemblies);
                    context = null;
                }
                else if (context is AssemblyLoadContext assemblyLoadContext)
                {
                    // An unrecognised context still contributes its assemblies, but the walk stops
                    // because its parent chain cannot be followed.
                    Debug.LogError($"Getting assemblies from an unknown {nameof(AssemblyLoadContext)} ({assemblyLoadContext.Name})");
                    assemblies.AddRange(assemblyLoadContext.Assemblies);
                    context = null;
                }
            }

            return assemblies;
        }

        [UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
        public Assembly LoadFromPath(string assemblyPath)
        {
            // This fallback runs only for a non-null foreign context, because the null case maps
            // to Default, so reading Name and GetType below cannot hit null.
            if (TryGetCurrentUnityAssemblyLoadContextWrapper(out var unityAssemblyLoadContextWrapper))
            {
                return unityAssemblyLoadContextWrapper.LoadFromPath(assemblyPath);
            }

            Debug.LogError(
                $"{nameof(AssemblyLoadContext.CurrentContextualReflectionContext)} does not contain an {nameof(UnityAssemblyLoadContextWrapper.UnityAssemblyLoadContext)} or {nameof(UnityAssemblyLoadContextWrapper.Default)}. The {nameof(AssemblyLoadContext.CurrentContextualReflectionContext)} points to {AssemblyLoadContext.CurrentContextualReflectionContext.Name} of type {AssemblyLoadContext.CurrentContextualReflectionContext.GetType()} which can cause instabilities to the entire Unity assembly loading system");
            // After logging the error, the assembly still loads into the foreign context rather
            // than failing.
            return AssemblyLoadContext.CurrentContextualReflectionContext.LoadFromAssemblyPath(assemblyPath);
        }

        [UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
        public Assembly LoadFromStream(Stream assemblyStream, Stream symbolsStream)
        {
            // Follows the same rules as LoadFromPath; the symbols stream goes along unchanged.
            if (TryGetCurrentUnityAssemblyLoadContextWrapper(out var unityAssemblyLoadContextWrapper))
            {
                return unityAssemblyLoadContextWrapper.LoadFromStream(assemblyStream, symbolsStream);
            }

            Debug.LogError($"{nameof(AssemblyLoadContext.CurrentContextualReflectionContext)} does not contain an {nameof(UnityAssemblyLoadContextWrapper.UnityAssemblyLoadContext)} or {nameof(UnityAssemblyLoadContextWrapper.Default)}. The {nameof(AssemblyLoadContext.CurrentContextualReflectionContext)} points to {AssemblyLoadContext.CurrentContextualReflectionContext.Name} of type {AssemblyLoadContext.CurrentContextualReflectionContext.GetType()} which can cause instabilities to the entire Unity assembly loading system");
            return AssemblyLoadContext.CurrentContextualReflectionContext.LoadFromStream(assemblyStream, symbolsStream);
        }

        /// <summary>
        /// Compares against the runtime's AssemblyLoadContext.Default, not the wrapper's Default,
        /// so an assembly in any other context counts as user code.
        /// </summary>
        public bool IsAssemblyInUserCodeALC(Assembly assembly)
        {
            return AssemblyLoadContext.GetLoadContext(assembly) != AssemblyLoadContext.Default;
        }

        /// <summary>
        /// Handlers attach to whichever wrapper is current at the time of the call, so remove must
        /// run under the same contextual context as add to reach the same wrapper. Under a foreign
        /// context both do nothing.
        /// </summary>
        event Func<AssemblyName, Assembly> ICurrentAssemblyLoadContext.AssemblyResolve
        {
            add
            {
                if (TryGetCurrentUnityAssemblyLoadContextWrapper(out var unityAssemblyLoadContextWrapper))
                {
                    unityAssemblyLoadContextWrapper.AssemblyResolve += value;
                }
            }

            remove
            {
                if (TryGetCurrentUnityAssemblyLoadContextWrapper(out var unityAssemblyLoadContextWrapper))
                {
                    unityAssemblyLoadContextWrapper.AssemblyResolve -= value;
                }
            }
        }

        /// <summary>
        /// Maps null and Default's own context to Default, and an inner context to its wrapper, all
        /// returning true; any other context, including a plain AssemblyLoadContext, gives null and
        /// false.
        /// </summary>
        internal static bool TryGetCurrentUnityAssemblyLoadContextWrapper(out UnityAssemblyLoadContextWrapper unityAssemblyLoadContextWrapper)
        {
            switch (AssemblyLoadContext.CurrentContextualReflectionContext)
            {
                case null:
                case var current when current == UnityAssemblyLoadContextWrapper.Default.UnderlyingAssemblyLoadContext:
                {
                    unityAssemblyLoadContextWrapper = UnityAssemblyLoadContextWrapper.Default;
                    return true;
                }
                case UnityAssemblyLoadContextWrapper.UnityAssemblyLoadContext unityAssemblyLoadContext:
                    unityAssemblyLoadContextWrapper = unityAssemblyLoadContext.UnityAssemblyLoadContextWrapper;
                    return true;
                default:
                    unityAssemblyLoadContextWrapper = null;
                    return false;
            }
        }
    }
}
