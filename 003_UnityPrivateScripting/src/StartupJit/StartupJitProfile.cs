/*
 * The recorded profile of one project: for each assembly, by name and module version id, the
 * methods that its run compiled, each as its metadata token, the type name that the runtime gave
 * for it (MethodNamespace, with generic arguments), whether it is generic, and the milliseconds
 * from the start of its batch. It is kept as JSON; a missing or unreadable file gives an empty
 * profile, so the warm-up only loses time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Unity.Private.Scripting.StartupJit
{
    internal sealed class StartupJitProfile
    {
        internal sealed class Entry
        {
            public int Token { get; init; }
            public string MethodNamespace { get; init; }
            public bool IsGeneric { get; init; }
            public double TMs { get; init; }
        }

        internal sealed class AssemblyEntry
        {
            public string Name { get; init; }
            public Guid Mvid { get; init; }
            public List<Entry> Methods { get; init; } = new List<Entry>();
        }

        static readonly JsonSerializerOptions s_JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        readonly Dictionary<Guid, AssemblyEntry> _byMvid = new Dictionary<Guid, AssemblyEntry>();
        readonly HashSet<string> _names = new HashSet<string>();

        StartupJitProfile(string path, List<AssemblyEntry> assemblies, double loadMs)
        {
            Path = path;
            Assemblies = assemblies;
            LoadMs = loadMs;
            foreach (var assembly in assemblies)
            {
                _byMvid[assembly.Mvid] = assembly;
                _names.Add(assembly.Name);
            }
        }

        public string Path { get; }
        public IReadOnlyList<AssemblyEntry> Assemblies { get; }
        public double LoadMs { get; }

        public AssemblyEntry TryGet(Guid mvid) => _byMvid.TryGetValue(mvid, out var assembly) ? assembly : null;

        public bool ContainsName(string name) => _names.Contains(name);

        public static Task<StartupJitProfile> LoadAsync(string path)
        {
            return Task.Run(() =>
            {
                var stopwatch = Stopwatch.StartNew();
                var assemblies = new List<AssemblyEntry>();
                try
                {
                    if (File.Exists(path))
                        assemblies = JsonSerializer.Deserialize<List<AssemblyEntry>>(File.ReadAllText(path), s_JsonOptions) ?? assemblies;
                }
                catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
                {
                    Log($"[StartupJit] event=ProfileUnreadable path={path} error={exception.Message}");
                }
                return new StartupJitProfile(path, assemblies, stopwatch.Elapsed.TotalMilliseconds);
            });
        }

        /// <summary>
        /// Writes the assemblies to this profile's file, creating its folder.
        /// </summary>
        internal void Save(IEnumerable<AssemblyEntry> assemblies)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, JsonSerializer.Serialize(assemblies.ToList(), s_JsonOptions));
        }

        public static void Log(string message)
        {
            Unity.Scripting.Debug.Log(message);
        }
    }
}
