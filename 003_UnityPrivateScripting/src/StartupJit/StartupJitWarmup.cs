/*
 * Connects assembly load batches to the replayer and the profile recorder. Create starts loading
 * the project profile and an optional built-in profile, and returns a no-op instance when no
 * project root can be derived. Callers pair BeginBatch with EndBatch: EndBatch blocks on both
 * loads, then PlanBatch matches each assembly by module version id. EndBatch submits the matched
 * methods for replay, hands unmatched assemblies to the recorder and logs a summary.
 * DiscardPending and Dispose cancel the replay; StopRecording ends recording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Unity.Private.Scripting.StartupJit
{
    internal sealed class StartupJitWarmup : IStartupJitWarmup
    {
        const string k_ProfileFileName = "StartupJitProfile.json";

        /// <summary>
        /// Result of PlanBatch: the items to replay, the assemblies that need a fresh profile, and
        /// per-assembly counts for the log.
        /// </summary>
        internal sealed class BatchPlan
        {
            public readonly List<StartupJitReplayer.WorkItem> Items = new List<StartupJitReplayer.WorkItem>();
            public readonly List<Assembly> StaleAssemblies = new List<Assembly>();
            public int Matched;
            public int BuiltinMatched;
            public int Stale;
            public int Unknown;
        }

        readonly Task<StartupJitProfile> _profileLoad;
        readonly Task<StartupJitProfile> _builtinLoad;
        readonly StartupJitProfileRecorder _recorder;
        /// <summary>
        /// Counts BeginBatch calls; only the first batch is labelled startup for the recorder,
        /// every later one reload.
        /// </summary>
        int _batchCount;

        internal static IStartupJitWarmup Create(string userAssembliesPath, string managedScriptingCorePath, bool recordProfile)
        {
            if (string.IsNullOrEmpty(userAssembliesPath))
                return Disabled.Instance;

            // The project root is the parent directory of the user assemblies path: for /a/b/c the
            // root is /a/b and the profile is /a/b/Scripting/StartupJitProfile.json.
            var projectRoot = Path.GetDirectoryName(Path.GetFullPath(userAssembliesPath));
            if (string.IsNullOrEmpty(projectRoot))
                return Disabled.Instance;

            // The project profile lives in a Scripting directory beside the user assemblies.
            var profileLoad = StartupJitProfile.LoadAsync(Path.Combine(projectRoot, "Scripting", k_ProfileFileName));
            // Shipped beside the managed scripting core rather than regenerated.
            var builtinLoad = string.IsNullOrEmpty(managedScriptingCorePath)
                ? null
                : StartupJitProfile.LoadAsync(Path.Combine(managedScriptingCorePath, k_ProfileFileName));
            // The recorder is given the same project profile load task the replay reads.
            return new StartupJitWarmup(profileLoad, builtinLoad,
                recordProfile ? new StartupJitProfileRecorder(profileLoad) : null);
        }

        internal StartupJitWarmup(Task<StartupJitProfile> profile, Task<StartupJitProfile> builtin, StartupJitProfileRecorder recorder)
        {
            _profileLoad = profile;
            _builtinLoad = builtin;
            _recorder = recorder;
        }

        readonly StartupJitReplayer _replayer = new StartupJitReplayer();
        /// <summary>
        /// Weak keys let modules from unloaded assemblies drop out, while a module still alive is
        /// never queued twice; the value is only a marker.
        /// </summary>
        readonly ConditionalWeakTable<Module, object> _replayedModules = new ConditionalWeakTable<Module, object>();
        readonly object _replayedMarker = new object();

        public void BeginBatch()
        {
            _batchCount++;
            _recorder?.BeginBatch();
        }

        public void EndBatch(IReadOnlyList<Assembly> assemblies)
        {
            // Blocks the calling thread until the profile files have been read.
            var profile = _profileLoad.GetAwaiter().GetResult();
            var builtin = _builtinLoad?.GetAwaiter().GetResult();
            var plan = PlanBatch(assemblies, profile, builtin);

            if (plan.Items.Count > 0)
                _replayer.Submit(plan.Items);

            var recording = 0;
            if (_recorder != null)
            {
                // The log flag is 1 only when some assembly needs a new profile, but the
                // recorder's EndBatch is called either way, even with an empty list.
                recording = plan.StaleAssemblies.Count > 0 ? 1 : 0;
                _recorder.EndBatch(plan.StaleAssemblies, _batchCount == 1 ? "startup" : "reload");
            }

            var methods = 0;
            var generic = 0;
            foreach (var item in plan.Items)
            {
                if (item.Entry.IsGeneric)
                    generic++;
                else
                    methods++;
            }

            StartupJitProfile.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "[StartupJit] event=ReplayQueued matched={0} builtin={1} stale={2} methods={3} generic={4} profileLoadMs={5:F1} unknown={6} recording={7}",
                plan.Matched, plan.BuiltinMatched, plan.Stale, methods, generic, profile.LoadMs, plan.Unknown, recording));
        }

        /// <summary>
        /// Each assembly is classed by its manifest module's version id: Matched when the project
        /// profile has it, Stale when only its name is in the profile, Unknown otherwise.
        /// Non-dynamic Stale and Unknown assemblies are queued for recording, and the built-in
        /// profile is matched on its own.
        /// </summary>
        internal BatchPlan PlanBatch(IReadOnlyList<Assembly> assemblies, StartupJitProfile profile, StartupJitProfile builtin)
        {
            var plan = new BatchPlan();
            // Reused across assemblies so the batch does not allocate one set per assembly.
            HashSet<(int Token, string Namespace)> builtinKeys = null;
            foreach (var assembly in assemblies)
            {
                var module = assembly.ManifestModule;
                var mvid = module.ModuleVersionId;
                // Two independent graphs, so a matched build composes with whatever the project recorded.
                var builtinEntries = builtin?.TryGet(mvid);
                if (builtinEntries != null)
                    plan.BuiltinMatched++;

                var entries = profile.TryGet(mvid);
                if (entries != null)
                    plan.Matched++;
                else if (profile.ContainsName(assembly.GetName().Name ?? string.Empty))
                {
                    plan.Stale++;
                    if (!assembly.IsDynamic)
                        plan.StaleAssemblies.Add(assembly);
                }
                else
                {
                    plan.Unknown++;
                    if (!assembly.IsDynamic)
                        plan.StaleAssemblies.Add(assembly);
                }
                // An assembly with neither graph adds no work and is not marked replayed, so a
                // later batch can still replay it.
                if (entries == null && builtinEntries == null)
                    continue;

                // At most one replay per module.
                if (!_replayedModules.TryAdd(module, _replayedMarker))
                    continue;

                // Built-in entries first, then the project entries the built-in graph does not already cover.
                if (builtinEntries != null)
                    foreach (var entry in builtinEntries.Methods)
                        plan.Items.Add(new StartupJitReplayer.WorkItem(module, entry));

                if (entries != null)
                {
                    if (builtinEntries != null)
                    {
                        // Filled from this assembly's built-in entries only and cleared each time,
                        // so one assembly's entries never hide another's. Example: built-in (10,
                        // A) hides project (10, A) but not project (10, B).
                        builtinKeys ??= new HashSet<(int, string)>();
                        builtinKeys.Clear();
                        foreach (var existing in builtinEntries.Methods)
                            builtinKeys.Add((existing.Token, existing.MethodNamespace));
                    }
                    foreach (var entry in entries.Methods)
                        if (builtinEntries == null || !builtinKeys.Contains((entry.Token, entry.MethodNamespace)))
                            plan.Items.Add(new StartupJitReplayer.WorkItem(module, entry));
                }
            }

            return plan;
        }

        public void DiscardPending()
        {
            _replayer.Cancel();
        }

        public void StopRecording(bool waitForSave)
        {
            // Only the quit path waits for the save; the frame-end stop passes false and does not.
            _recorder?.Stop(waitForSave, waitForSave ? "Quit" : "FrameEnd");
        }

        public void Dispose()
        {
            _replayer.Cancel();
        }

        /// <summary>
        /// No-op implementation that Create returns when there is no usable path, so callers need
        /// no null checks.
        /// </summary>
        sealed class Disabled : IStartupJitWarmup
        {
            public static readonly Disabled Instance = new Disabled();
            public void BeginBatch() { }
            public void EndBatch(IReadOnlyList<Assembly> assemblies) { }
            public void DiscardPending() { }
            public void StopRecording(bool waitForSave) { }
            public void Dispose() { }
        }
    }
}
