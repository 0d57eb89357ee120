/*
 * Records a new profile for the assemblies that the loaded one did not match. From the end of a
 * batch it listens to the runtime's JIT events and keeps each method of those assemblies the first
 * time it is compiled, with the milliseconds since the batch began. Stop ends the listening and
 * saves the profile: the recorded assemblies replace any of the same name, the others are kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Unity.Private.Scripting.StartupJit
{
    internal sealed class StartupJitProfileRecorder
    {
        const EventKeywords k_JitKeyword = (EventKeywords)0x10;
        const uint k_GenericMethodFlag = 0x2;

        /// <summary>
        /// Listens to the runtime's method load events, which name the method by token, type and
        /// name; it is made only once there is an assembly to record.
        /// </summary>
        sealed class JitListener : EventListener
        {
            readonly StartupJitProfileRecorder _recorder;

            public JitListener(StartupJitProfileRecorder recorder)
            {
                _recorder = recorder;
            }

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "Microsoft-Windows-DotNETRuntime")
                    EnableEvents(eventSource, EventLevel.Verbose, k_JitKeyword);
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                if (_recorder == null || eventData.EventName == null || !eventData.EventName.StartsWith("MethodLoadVerbose", StringComparison.Ordinal))
                    return;

                object Payload(string name) => eventData.Payload[eventData.PayloadNames.IndexOf(name)];
                _recorder.OnMethodCompiled(
                    unchecked((int)Convert.ToUInt32(Payload("MethodToken"))),
                    (string)Payload("MethodNamespace"),
                    (string)Payload("MethodName"),
                    (Convert.ToUInt32(Payload("MethodFlags")) & k_GenericMethodFlag) != 0);
            }
        }

        sealed class Recording
        {
            public StartupJitProfile.AssemblyEntry Entry;
            public readonly HashSet<(int, string)> Seen = new HashSet<(int, string)>();
        }

        readonly Task<StartupJitProfile> _profileLoad;
        readonly Dictionary<Module, Recording> _recordings = new Dictionary<Module, Recording>();
        readonly Stopwatch _sinceBatchBegan = new Stopwatch();
        JitListener _listener;
        bool _stopped;

        public StartupJitProfileRecorder(Task<StartupJitProfile> profileLoad)
        {
            _profileLoad = profileLoad;
        }

        public void BeginBatch()
        {
            lock (_recordings)
                _sinceBatchBegan.Restart();
        }

        public void EndBatch(List<Assembly> assemblies, string batchKind)
        {
            lock (_recordings)
            {
                if (_stopped)
                    return;

                foreach (var assembly in assemblies)
                {
                    _recordings[assembly.ManifestModule] = new Recording
                    {
                        Entry = new StartupJitProfile.AssemblyEntry { Name = assembly.GetName().Name, Mvid = assembly.ManifestModule.ModuleVersionId },
                    };
                }

                if (_recordings.Count > 0)
                    _listener ??= new JitListener(this);
            }

            StartupJitProfile.Log(string.Format(CultureInfo.InvariantCulture,
                "[StartupJit] event=RecordBatch kind={0} assemblies={1}", batchKind, assemblies.Count));
        }

        [System.Diagnostics.CodeAnalysis.UnconditionalSuppressMessage("ILLinker", "IL2026",
            Justification = "Reads tokens of the untrimmed editor assemblies being recorded")]
        void OnMethodCompiled(int token, string methodNamespace, string methodName, bool isGeneric)
        {
            lock (_recordings)
            {
                if (_stopped)
                    return;

                // The event names no assembly, so the method is the one whose token resolves to the
                // same name and type in a recorded module.
                foreach (var (module, recording) in _recordings)
                {
                    MethodBase method;
                    try
                    {
                        method = module.ResolveMethod(token);
                    }
                    catch (ArgumentException)
                    {
                        continue;
                    }

                    var declaringType = method?.DeclaringType;
                    if (declaringType == null || method.Name != methodName)
                        continue;

                    var typeName = (declaringType.IsGenericType ? declaringType.GetGenericTypeDefinition() : declaringType).FullName;
                    if (methodNamespace != typeName && !methodNamespace.StartsWith(typeName + "[", StringComparison.Ordinal))
                        continue;

                    // A method compiled again at a higher tier keeps its first time.
                    if (recording.Seen.Add((token, methodNamespace)))
                    {
                        recording.Entry.Methods.Add(new StartupJitProfile.Entry
                        {
                            Token = token,
                            MethodNamespace = methodNamespace,
                            IsGeneric = isGeneric,
                            TMs = _sinceBatchBegan.Elapsed.TotalMilliseconds,
                        });
                    }
                    return;
                }
            }
        }

        public void Stop(bool waitForSave, string reason)
        {
            List<StartupJitProfile.AssemblyEntry> recorded;
            lock (_recordings)
            {
                if (_stopped)
                    return;

                _stopped = true;
                _listener?.Dispose();
                recorded = _recordings.Values.Select(r => r.Entry).ToList();
            }

            var save = Task.Run(() =>
            {
                var profile = _profileLoad.GetAwaiter().GetResult();
                var names = new HashSet<string>(recorded.Select(a => a.Name));
                profile.Save(profile.Assemblies.Where(a => !names.Contains(a.Name)).Concat(recorded));
                StartupJitProfile.Log(string.Format(CultureInfo.InvariantCulture,
                    "[StartupJit] event=ProfileSaved reason={0} assemblies={1} methods={2} path={3}",
                    reason, recorded.Count, recorded.Sum(a => a.Methods.Count), profile.Path));
            });

            if (waitForSave)
                save.GetAwaiter().GetResult();
        }
    }
}
