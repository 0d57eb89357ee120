/*
 * Pre-compiles recorded methods on background threads. Submit sorts work items by recorded time,
 * keeping profile order on ties, and queues them in a fresh Batch. It then cancels any running
 * batch and starts Run on a task. Run drains the queue through Parallel.ForEach with at most
 * s_ThreadCount workers, and Prepare turns each entry's metadata token into a method handle for
 * RuntimeHelpers.PrepareMethod, tallying outcomes in the batch's Interlocked counters. Generic
 * entries go through ResolveGeneric and CloseGenericMethod, which resolve recorded type names
 * through a per-batch cache and the Unity load-context wrapper chain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Unity.Private.Scripting.AssemblyLoader;

namespace Unity.Private.Scripting.StartupJit
{
    internal sealed class StartupJitReplayer : IDisposable
    {
        /// <summary>
        /// Upper bound on how long Cancel blocks waiting for Run; after it Cancel returns and drops
        /// the batch whether or not Run has finished.
        /// </summary>
        const int k_CancelWaitMs = 2000;

        // Keep the shared pool clear while user code runs.
        static readonly int s_ThreadCount = Math.Clamp(Environment.ProcessorCount / 3, 3, 6);

        /// <summary>
        /// One unit of replay: the module whose metadata the entry's token refers to, paired with
        /// the recorded profile entry.
        /// </summary>
        internal readonly struct WorkItem
        {
            public readonly System.Reflection.Module Module;
            public readonly StartupJitProfile.Entry Entry;

            public WorkItem(System.Reflection.Module module, StartupJitProfile.Entry entry)
            {
                Module = module;
                Entry = entry;
            }
        }

        /// <summary>
        /// State for one Submit: the ordered queue the workers drain, the token Cancel trips, a
        /// type-name cache scoped to this batch, and outcome counters that Run logs at the end.
        /// </summary>
        internal sealed class Batch
        {
            public readonly ConcurrentQueue<WorkItem> Items = new ConcurrentQueue<WorkItem>();
            public readonly CancellationTokenSource Cancellation = new CancellationTokenSource();
            /// <summary>
            /// Keyed by load context as well as name, because one name can resolve to different
            /// types in different contexts; null results are stored too, so a failed lookup is
            /// answered from the cache next time.
            /// </summary>
            public readonly ConcurrentDictionary<(AssemblyLoadContext Context, string Name), System.Type> TypeCache =
                new ConcurrentDictionary<(AssemblyLoadContext Context, string Name), System.Type>();

            /// <summary>
            /// Plain fields rather than properties so several worker threads can pass them by ref
            /// to Interlocked.Increment.
            /// </summary>
            public long Prepared;
            public long ResolveFailed;
            public long GenericResolved;
            public long GenericSkipped;
            public long Failed;
        }

        // The active batch. Submit cancels it first, so a reload never races a still-running replay.
        StartupJitReplayer.Batch _current;
        /// <summary>
        /// Starts as a completed task so it is never null when Cancel waits on it.
        /// </summary>
        Task _run = Task.CompletedTask;

        public void Dispose()
        {
            Cancel();
        }

        /// <summary>
        /// Trips the batch token so Parallel.ForEach stops handing out items, then waits up to
        /// k_CancelWaitMs for Run; a PrepareMethod call already in progress is not interrupted.
        /// </summary>
        internal void Cancel()
        {
            // Read once so the null check and the cancel act on the same batch.
            var current = _current;
            if (current == null) return;

            current.Cancellation.Cancel();
            _run.Wait(k_CancelWaitMs);
            // Cleared after the wait, so a second Cancel or a later Dispose returns at once.
            _current = null;
        }

        // Replay items earliest first: the head of the profile is what startup runs, so it is what the
        // system pool must finish before managed code can do anything else.
        internal void Submit(List<WorkItem> items)
        {
            // Indices are sorted instead of items so a tie on TMs falls back to original position,
            // which makes the unstable Array.Sort stable. Example: items with TMs 5, 2, 5 give
            // order 1, 0, 2.
            var order = new int[items.Count];
            for (var i = 0; i < order.Length; i++)
                order[i] = i;

            Array.Sort(order, (a, b) =>
            {
                var compare = items[a].Entry.TMs.CompareTo(items[b].Entry.TMs);
                return compare == 0 ? a.CompareTo(b) : compare;
            });

            var batch = new Batch();
            foreach (var index in order)
                batch.Items.Enqueue(items[index]);

            // The old batch is stopped before the new one is published, so Submit never leaves two
            // of its batches referenced by _current.
            Cancel();
            _current = batch;
            // Run goes to a pool task, so Submit returns without waiting for any compilation.
            _run = Task.Run(() => Run(batch));
        }

        void Run(Batch batch)
        {
            var cancelled = false;
            try
            {
                // NoBuffering makes each worker pull one item at a time from the lazy Dequeue
                // sequence, so items leave the queue in close to earliest-first order instead of
                // in chunks.
                Parallel.ForEach(Partitioner.Create(Dequeue(batch.Items), EnumerablePartitionerOptions.NoBuffering),
                    new ParallelOptions { MaxDegreeOfParallelism = s_ThreadCount, CancellationToken = batch.Cancellation.Token },
                    item => Prepare(in item, batch));
            }
            catch (OperationCanceledException)
            {
                // Raised by Parallel.ForEach when the batch token is tripped; the counts reached
                // so far are still logged below.
                cancelled = true;
            }
            catch (Exception exception)
            {
                // Losing the pre-JIT only costs startup time, never correctness.
                StartupJitProfile.Log($"[StartupJit] event=ReplayFailed error={exception}");
            }

            // Reached on every exit path, and only after Parallel.ForEach has returned or thrown,
            // so no worker is still updating the counters it prints.
            StartupJitProfile.Log(string.Format(CultureInfo.InvariantCulture,
                "[StartupJit] event=ReplayDone prepared={0} resolveFailed={1} genericResolved={2} genericSkipped={3} failed={4} threads={5} cancelled={6}",
                batch.Prepared, batch.ResolveFailed, batch.GenericResolved, batch.GenericSkipped, batch.Failed,
                s_ThreadCount, cancelled ? 1 : 0));
        }

        /// <summary>
        /// Lazy so the partitioner takes items only as workers ask for them; the sequence ends the
        /// first time the queue is empty.
        /// </summary>
        static IEnumerable<WorkItem> Dequeue(ConcurrentQueue<WorkItem> items)
        {
            while (items.TryDequeue(out var item))
                yield return item;
        }

        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2026",
            Justification = "Replays tokens of the untrimmed editor assemblies that produced them")]
        internal void Prepare(in WorkItem item, Batch batch)
        {
            RuntimeMethodHandle handle;
            // Non-generic entries go straight from token to handle, with no MethodBase allocated.
            if (!item.Entry.IsGeneric)
            {
                // A token that no longer resolves means the method was rewritten in a way the hash did not
                // capture. Preparing the wrong method would be worse than preparing none.
                try
                {
                    handle = item.Module.ModuleHandle.ResolveMethodHandle(item.Entry.Token);
                }
                catch (ArgumentException)
                {
                    // Counted and dropped; the other items carry on.
                    Interlocked.Increment(ref batch.ResolveFailed);
                    return;
                }
            }
            else
            {
                // Generic entries need a MethodBase to inspect and possibly close, so they take
                // the reflection path.
                var method = ResolveGeneric(in item, batch);
                if (method == null)
                    return;

                handle = method.MethodHandle;
            }

            try
            {
                // Any exception counts as Failed and is swallowed here, so one bad method does not
                // end the whole Parallel.ForEach.
                RuntimeHelpers.PrepareMethod(handle);
                Interlocked.Increment(ref batch.Prepared);
            }
            catch (Exception)
            {
                Interlocked.Increment(ref batch.Failed);
            }
        }

        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2026",
            Justification = "Replays tokens of the untrimmed editor assemblies that produced them")]
        System.Reflection.MethodBase ResolveGeneric(in WorkItem item, Batch batch)
        {
            System.Reflection.MethodBase method;
            try
            {
                // A MethodBase is needed here, not just a handle, so its body and generic shape
                // can be checked.
                method = item.Module.ResolveMethod(item.Entry.Token);
            }
            catch (ArgumentException)
            {
                method = null;
            }

            // Methods with no compilable body are counted as ResolveFailed, the same as tokens
            // that do not resolve.
            if (method == null || !HasBody(method))
            {
                Interlocked.Increment(ref batch.ResolveFailed);
                return null;
            }

            // A definition of an open generic is resolvable but not JIT-able, and the recorder may have
            // captured one when a live instantiation had not been created yet. Close it over the recorded
            // arguments; if they cannot stand in for the real ones, skip rather than pre-compile a shape the
            // run never used.
            if (!method.ContainsGenericParameters)
                return method;

            method = CloseGenericMethod(method, in item, batch);
            if (method == null)
            {
                Interlocked.Increment(ref batch.GenericSkipped);
                return null;
            }

            Interlocked.Increment(ref batch.GenericResolved);
            return method;
        }

        static bool HasBody(System.Reflection.MethodBase method)
        {
            // Abstract methods have no body and PinvokeImpl methods call into native code, so
            // neither has anything to compile.
            if (method.IsAbstract || (method.Attributes & System.Reflection.MethodAttributes.PinvokeImpl) != 0)
                return false;

            // InternalCall methods carry a token but their code lives in the runtime: there is nothing
            // emitted for PrepareMethod to compile. Methods whose code type is not IL have none either.
            return (method.GetMethodImplementationFlags() &
                    (System.Reflection.MethodImplAttributes.InternalCall | System.Reflection.MethodImplAttributes.Runtime)) == 0;
        }

        /// <summary>
        /// Closes an open method in two steps: first the declaring type, from the type name
        /// recorded in MethodNamespace, then the method's own type parameters, each replaced by
        /// object. Returns null whenever either step cannot give a fully closed method.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2060",
            Justification = "Pre-JIT of instantiations the recorded run already used")]
        System.Reflection.MethodBase CloseGenericMethod(System.Reflection.MethodBase method, in WorkItem item, Batch batch)
        {
            var declaringType = method.DeclaringType;
            if (declaringType != null && declaringType.ContainsGenericParameters)
            {
                if (!declaringType.IsGenericType)
                    return null;

                // The entry's MethodNamespace is parsed as a type name and must yield a closed
                // generic type.
                var closed = ResolveTypeName(item.Entry.MethodNamespace, item.Module, batch);
                if (closed == null || closed.ContainsGenericParameters || !closed.IsGenericType)
                    return null;

                // Different definitions of the same generic type name in different assemblies: closing a
                // method over another type's parameters would fail or pre-compile the wrong thing.
                if (closed.GetGenericTypeDefinition() != declaringType.GetGenericTypeDefinition())
                    return null;

                // With the closed type's handle this returns the same method as a member of that
                // instantiation; it may still have open parameters of its own, checked next.
                method = System.Reflection.MethodBase.GetMethodFromHandle(method.MethodHandle, closed.TypeHandle);
            }

            if (!method.ContainsGenericParameters)
                return method;

            // Only a generic method definition has parameters that can be substituted, so anything
            // else still open is skipped.
            if (!(method is System.Reflection.MethodInfo info) || !info.IsGenericMethodDefinition)
                return null;

            var arguments = info.GetGenericArguments();
            for (var i = 0; i < arguments.Length; i++)
            {
                // A parameter with the struct constraint can never take object, so the whole
                // method is skipped. Example: M<T> where T : struct gives null, while M<T> where T
                // : class becomes M<object>.
                if ((arguments[i].GenericParameterAttributes &
                     System.Reflection.GenericParameterAttributes.NotNullableValueTypeConstraint) != 0)
                    return null;

                arguments[i] = typeof(object);
            }

            try
            {
                // MakeGenericMethod throws ArgumentException when object breaks another
                // constraint, such as an interface or base-class constraint; that also counts as
                // skipped.
                return info.MakeGenericMethod(arguments);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        // A type the runtime has not loaded yet cannot be resolved with GetType alone: for user assemblies
        // GetType does not search the runtime's probing path, only the calling assembly.
        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2057",
            Justification = "Resolves type names recorded from the same untrimmed editor assemblies")]
        System.Type ResolveTypeName(string typeName, System.Reflection.Module module, Batch batch)
        {
            // Each type name inside the string, generic arguments included, is handed to
            // ResolveLeafTypeName, and the assembly resolver returns null for every assembly name;
            // parse or resolver exceptions give null instead of reaching Prepare.
            try
            {
                return System.Type.GetType(typeName,
                    _ => null,
                    (_, name, _) => ResolveLeafTypeName(name, module, batch),
                    throwOnError: false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2026",
            Justification = "Resolves type names recorded from the same untrimmed editor assemblies")]
        internal System.Type ResolveLeafTypeName(string name, System.Reflection.Module module, Batch batch)
        {
            // A generic parameter recorded as closed over System.__Canon: object stands in for it, the same
            // substitution CloseGenericMethod makes.
            if (name == "System.__Canon")
                return typeof(object);

            // The module's own load context is part of the cache key, so one name in two contexts
            // is resolved separately.
            var context = AssemblyLoadContext.GetLoadContext(module.Assembly);
            var key = (context, name);
            if (batch.TypeCache.TryGetValue(key, out var cached))
                return cached;

            // The Unity wrapper hides the real user context: its own GetType resolves into the shared default
            // context instead, which is where a user type becomes a different RuntimeType or disappears.
            var resolved = module.Assembly.GetType(name, throwOnError: false) ??
                           typeof(object).Assembly.GetType(name, throwOnError: false) ??
                           FindInContextChain(context, name);
            batch.TypeCache[key] = resolved;
            return resolved;
        }

        /// <summary>
        /// Maps the load context to its Unity wrapper, searches that wrapper's assemblies, then its
        /// parent contexts from last to first, returning the first match; a context that is neither
        /// a Unity context nor the default context gives null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2026",
            Justification = "Resolves type names recorded from the same untrimmed editor assemblies")]
        static System.Type FindInContextChain(AssemblyLoadContext context, string name)
        {
            UnityAssemblyLoadContextWrapper wrapper;
            if (context is UnityAssemblyLoadContextWrapper.UnityAssemblyLoadContext unityContext)
                wrapper = unityContext.UnityAssemblyLoadContextWrapper;
            else if (context == AssemblyLoadContext.Default)
                wrapper = UnityAssemblyLoadContextWrapper.Default;
            else
                wrapper = null;

            // An unloading wrapper reports no loaded assemblies, and ParentContexts throws during reload.
            if (wrapper == null || wrapper.IsUnloading)
                return null;

            var resolved = FindIn(wrapper, name);
            for (var i = wrapper.ParentContexts.Length - 1; resolved == null && i >= 0; i--)
                resolved = FindIn(wrapper.ParentContexts[i], name);
            return resolved;
        }

        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2026",
            Justification = "Resolves type names recorded from the same untrimmed editor assemblies")]
        static System.Type FindIn(UnityAssemblyLoadContextWrapper wrapper, string name)
        {
            // Unloading marks the wrapper as soon as a reload starts while the frames of the previous load
            // are still alive, and reading Assemblies on it throws.
            if (wrapper.IsUnloading) return null;

            // Assemblies are searched in the order the context reports them, and the first one
            // defining the name wins.
            foreach (var assembly in wrapper.UnderlyingAssemblyLoadContext.Assemblies)
            {
                // GetType on a collectible dynamic assembly throws; real user assemblies load from disk.
                if (assembly.IsDynamic) continue;

                var type = assembly.GetType(name, throwOnError: false);
                if (type != null) return type;
            }
            return null;
        }
    }
}
