/*
 * Owns one load context for user code and the parent wrappers whose assemblies it sees. Default
 * wraps the runtime's default context; every other wrapper holds a collectible
 * UnityAssemblyLoadContext that points back to it, so a code reload can unload it. A name that the
 * context cannot find is looked up in the parents' loaded assemblies, then handed to the
 * AssemblyResolve handlers in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal class UnityAssemblyLoadContextWrapper
    {
        public static readonly UnityAssemblyLoadContextWrapper Default = new(null, AssemblyLoadContext.Default, Array.Empty<UnityAssemblyLoadContextWrapper>());

        /// <summary>
        /// Collectible, so that Unload lets the collector free the user assemblies once nothing
        /// refers to them.
        /// </summary>
        internal sealed class UnityAssemblyLoadContext : AssemblyLoadContext
        {
            public UnityAssemblyLoadContextWrapper UnityAssemblyLoadContextWrapper { get; }

            public UnityAssemblyLoadContext(string name, UnityAssemblyLoadContextWrapper wrapper) : base(name, isCollectible: true)
            {
                UnityAssemblyLoadContextWrapper = wrapper;
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                // Parents nearest first; null hands the name on to the default context.
                var parents = UnityAssemblyLoadContextWrapper._parentContexts;
                for (var i = parents.Length - 1; i >= 0; i--)
                {
                    if (parents[i].TryGetLoadedAssembly(assemblyName, out var assembly))
                        return assembly;
                }
                return null;
            }
        }

        readonly UnityAssemblyLoadContextWrapper[] _parentContexts;

        public AssemblyLoadContext UnderlyingAssemblyLoadContext { get; }
        public bool IsUnloading { get; private set; }

        public event Func<AssemblyName, Assembly> AssemblyResolve;

        public UnityAssemblyLoadContextWrapper(string name, params UnityAssemblyLoadContextWrapper[] parentContexts)
            : this(name, null, parentContexts)
        {
        }

        /// <summary>
        /// With no underlying context given, the wrapper makes its own collectible one.
        /// </summary>
        UnityAssemblyLoadContextWrapper(string name, AssemblyLoadContext underlying, UnityAssemblyLoadContextWrapper[] parentContexts)
        {
            _parentContexts = parentContexts;
            UnderlyingAssemblyLoadContext = underlying ?? new UnityAssemblyLoadContext(name, this);
            UnderlyingAssemblyLoadContext.Resolving += (_, assemblyName) => OnAssemblyResolve(assemblyName);
        }

        /// <summary>
        /// The parents in the order given, the nearest last; read while unloading it throws.
        /// </summary>
        public UnityAssemblyLoadContextWrapper[] ParentContexts => !IsUnloading ? _parentContexts : throw new InvalidOperationException($"{UnderlyingAssemblyLoadContext.Name} is unloading");

        /// <summary>
        /// The nearest parent's context, or the default context when there is no parent; null for
        /// Default itself.
        /// </summary>
        public AssemblyLoadContext ParentContext =>
            this == Default ? null : _parentContexts.Length > 0 ? _parentContexts[^1].UnderlyingAssemblyLoadContext : Default.UnderlyingAssemblyLoadContext;

        public IEnumerable<Assembly> Assemblies => !IsUnloading ? UnderlyingAssemblyLoadContext.Assemblies : throw new InvalidOperationException($"{UnderlyingAssemblyLoadContext.Name} is unloading");

        public Assembly LoadFromPath(string assemblyPath) => this.GetOrLoadFromAssemblyPath(assemblyPath, AssemblyName.GetAssemblyName(assemblyPath));

        public Assembly LoadFromStream(Stream assemblyStream, Stream symbolsStream) => UnderlyingAssemblyLoadContext.LoadFromStream(assemblyStream, symbolsStream);

        public Assembly ForceLoadIntoAlcFromPath(string assemblyPath) => UnderlyingAssemblyLoadContext.LoadFromAssemblyPath(assemblyPath);

        public bool TryGetLoadedAssembly(AssemblyName assemblyName, out Assembly assembly)
        {
            foreach (var loaded in UnderlyingAssemblyLoadContext.Assemblies)
            {
                if (string.Equals(loaded.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase))
                {
                    assembly = loaded;
                    return true;
                }
            }
            assembly = null;
            return false;
        }

        public void Unload()
        {
            IsUnloading = true;
            AssemblyResolve = null;
            UnderlyingAssemblyLoadContext.Unload();
        }

        Assembly OnAssemblyResolve(AssemblyName assemblyName)
        {
            if (AssemblyResolve == null)
                return null;
            foreach (Func<AssemblyName, Assembly> handler in AssemblyResolve.GetInvocationList())
            {
                var assembly = handler(assemblyName);
                if (assembly != null)
                    return assembly;
            }
            return null;
        }
    }
}
