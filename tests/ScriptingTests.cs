/*
 * Tests for the scripting runtime: loading assemblies into contexts, unloading them and detecting
 * leaks, sticky validation logs, handle-based interop queries on methods and objects, moving state
 * between objects during code reload, enumeration through source-value adapters, and recording and
 * replaying startup JIT warmup profiles. The small classes at the top are fixtures for the
 * reflection, interop and generic-replay tests. The helpers Current, H and Capture are shared:
 * Current initializes the current-context service before reading it, H turns an object into a
 * handle pointer for the interop calls, and Capture collects console output that may arrive after
 * the action returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.Json;
using System.Threading;
using Unity.Private.Scripting.AssemblyLoader;
using Unity.Private.Scripting.CodeReload;
using Unity.Private.Scripting.Interop;
using Unity.Private.Scripting.ObjectTransfer;
using Unity.Private.Scripting.StartupJit;
using Unity.Scripting.AssemblyManagement;
using Unity.Scripting.ObjectTransfer;
using Xunit;
using NativeSupport = Unity.Scripting.LowLevel;

/// <summary>
/// Fixtures for generic replay: an open generic class method plus generic methods constrained to
/// class and to struct.
/// </summary>
class JitBox<T> { public T Get(T value) => value; }
class JitGenerics { public static T Class<T>(T value) where T : class => value; public static T Struct<T>(T value) where T : struct => value; }
/// <summary>
/// Legs carries a Description attribute and takes (int, string), which the method-query test reads
/// back through handles; Cat overrides Speak for the virtual-dispatch test.
/// </summary>
class Pet { public string Name; public virtual string Speak() => "..."; [Description("legs")] public int Legs(int count, string unit) => count; }
class Cat : Pet { public override string Speak() => "Meow"; }

public unsafe class ScriptingTests
{
    /// <summary>
    /// Copied beside the test binaries and loaded repeatedly into different contexts.
    /// </summary>
    static readonly string s_LorreLin = Path.Combine(AppContext.BaseDirectory, "LorreLin.dll");

    static ICurrentAssemblyLoadContext Current
    {
        get
        {
            // Called on every access before Instance is read; CS0618 is the obsolete-member
            // warning, suppressed only around that read.
            CurrentAssemblyLoadContext.Initialize();
#pragma warning disable CS0618
            return ICurrentAssemblyLoadContext.Instance;
#pragma warning restore CS0618
        }
    }

    /// <summary>
    /// Allocates a normal (strong) GCHandle and returns its pointer form, which is how the interop
    /// entry points take managed objects.
    /// </summary>
    static nint H(object o) => GCHandle.ToIntPtr(GCHandle.Alloc(o));

    /// <summary>
    /// Redirects Console.Out to a synchronized writer so output from other threads is captured,
    /// runs the action, then polls up to 50 times at 100 ms (about 5 s). It returns the captured
    /// text even if the predicate never matched, and always restores the previous writer.
    /// </summary>
    static string Capture(Func<string, bool> until, Action action)
    {
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            action();
            for (var i = 0; i < 50 && !until(output.ToString()); i++)
            {
                // Forces a collection on each poll so work that waits on the collector, such as
                // the leak check, can advance.
                GC.Collect();
                Thread.Sleep(100);
            }
            return output.ToString();
        }
        finally { Console.SetOut(previous); }
    }

    [Fact]
    public void AssemblyLoading_LoadsFromPathAndStreamIntoTheCurrentContext_AndResolvesThroughItsHandlers()
    {
        var wrapper = new UnityAssemblyLoadContextWrapper("Test");
        var asked = new List<string>();
        Func<AssemblyName, Assembly> first = n => { asked.Add("first " + n.Name); return null; };
        Func<AssemblyName, Assembly> second = n => { asked.Add("second " + n.Name); return null; };
        // Inside contextual reflection, Current loads into the wrapper's context, as the
        // GetLoadContext assertion below shows.
        using (wrapper.UnderlyingAssemblyLoadContext.EnterContextualReflection())
        {
            var fromPath = Current.LoadFromPath(s_LorreLin);
            // Loading the same path twice yields the same Assembly instance.
            Assert.Same(fromPath, Current.LoadFromPath(s_LorreLin));
            using var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Unity.U2D.Welcome.dll"));
            var fromStream = Current.LoadFromStream(stream, null);
            Assert.Same(wrapper.UnderlyingAssemblyLoadContext, AssemblyLoadContext.GetLoadContext(fromPath));
            // Loaded assemblies are listed in load order here, and the list also includes the core
            // library.
            Assert.Equal(new[] { fromPath, fromStream }, Current.GetLoadedAssemblies().Take(2));
            Assert.Contains(typeof(object).Assembly, Current.GetLoadedAssemblies());

            // Each handler returns null, so both run in subscription order before the load fails
            // with FileNotFoundException.
            Current.AssemblyResolve += first;
            Current.AssemblyResolve += second;
            Assert.Throws<FileNotFoundException>(() => wrapper.UnderlyingAssemblyLoadContext.LoadFromAssemblyName(new AssemblyName("Missing.Plugin")));
            Current.AssemblyResolve -= first;
        }
        // The handlers record their order of subscription: first, then second.
        Assert.Equal(new[] { "first Missing.Plugin", "second Missing.Plugin" }, asked);
        wrapper.Unload();
    }

    [Fact]
    public void UserCodeContextCheck_EveryContextButTheRuntimeDefaultIsUserCode()
    {
        var wrapper = new UnityAssemblyLoadContextWrapper("Test");
        // A wrapper-created context counts as user code, while the runtime default context and the
        // test assembly's own context do not.
        Assert.True(Current.IsAssemblyInUserCodeALC(wrapper.LoadFromPath(s_LorreLin)));
        Assert.False(Current.IsAssemblyInUserCodeALC(UnityAssemblyLoadContextWrapper.Default.LoadFromPath(s_LorreLin)));
        Assert.False(Current.IsAssemblyInUserCodeALC(typeof(ScriptingTests).Assembly));
        wrapper.Unload();
    }

    /// <summary>
    /// NoInlining keeps the wrappers as locals of this frame, so nothing in the caller keeps them
    /// reachable after it returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static (GCHandle collected, GCHandle leaked, object kept) UnloadTwoContexts()
    {
        var collected = new UnityAssemblyLoadContextWrapper("Collected");
        var leaked = new UnityAssemblyLoadContextWrapper("Leaked");
        collected.LoadFromPath(s_LorreLin);
        // An instance of a type from the Leaked context is returned to the caller, which keeps
        // that context alive.
        var kept = Activator.CreateInstance(leaked.LoadFromPath(s_LorreLin).GetType("LorreLin.Localization.Language"));
        // Weak handles observe both contexts without keeping them alive.
        var handles = (GCHandle.Alloc(collected.UnderlyingAssemblyLoadContext, GCHandleType.Weak), GCHandle.Alloc(leaked.UnderlyingAssemblyLoadContext, GCHandleType.Weak), kept);
        new WeakReference<UnityAssemblyLoadContextWrapper>(collected).Unload();
        new WeakReference<UnityAssemblyLoadContextWrapper>(leaked).Unload();
        return handles;
    }

    [Fact]
    public void Unload_LeakDetectorNamesTheContextStillAliveAfterItsCollections()
    {
        // The diagnostic switch is put in the process environment before the LeakDetector is
        // created.
        Environment.SetEnvironmentVariable("UNITY_DIAGNOSTIC_SWITCHES", LeakDetector.k_LeakDetectionSwitch);
        var (collected, leaked, kept) = UnloadTwoContexts();
        using var detector = new LeakDetector();
        var output = Capture(o => o.Contains("Leak detection"), () => detector.QueueAssemblyLoadContextForLeakDetection(new List<GCHandle> { collected, leaked }));
        // Of the two contexts, only Collected can be collected; Leaked stays alive because kept
        // references one of its types.
        Assert.Contains("Leak detection: 1 of 2 unloaded AssemblyLoadContext(s) collected", output);
        Assert.Contains("'Leaked' is still alive", output);
        Assert.DoesNotContain("'Collected'", output);
        // Holds kept until after the detector's report, so Leaked is still alive when the check
        // runs.
        GC.KeepAlive(kept);
    }

    [Fact]
    public void ValidationReport_ShowsAStickyWarningUntilCleared()
    {
        var reporter = new StickyLogUserAssemblyValidationReporter();
        // Report posts a sticky log that includes the assembly path and the message; Clear removes
        // it again.
        reporter.Report("LorreLin", s_LorreLin, "Missing: Plugin 1.0");
        Assert.Contains(NativeSupport.Logging.StickyLogs.Values, m => m.Contains(s_LorreLin) && m.Contains("Missing: Plugin 1.0"));
        reporter.Clear();
        Assert.DoesNotContain(NativeSupport.Logging.StickyLogs.Values, m => m.Contains("Missing: Plugin 1.0"));
    }

    [Fact]
    public void MethodQueries_AnswerFromTheMethodHandle()
    {
        // Raw method and type handles are passed as (method, class) pairs to each query.
        nint pet = typeof(Pet).TypeHandle.Value, legs = typeof(Pet).GetMethod("Legs").MethodHandle.Value;
        // The attribute comes back as a GCHandle pointer that is resolved to its target.
        var attribute = GCHandle.FromIntPtr(MethodInterop.method_get_attribute(legs, pet, typeof(DescriptionAttribute).TypeHandle.Value)).Target;
        Assert.Equal("legs", ((DescriptionAttribute)attribute).Description);
        Assert.True(MethodInterop.method_is_instance(legs, pet));
        // Argument indexes are zero-based: index 1 is the string parameter.
        Assert.Equal(typeof(string).TypeHandle.Value, MethodInterop.method_get_nth_argument_type(legs, pet, 1));
        Assert.Equal(2, MethodInterop.method_get_param_count(legs, pet));
        nint klass;
        // Round trip: handle to reflection object and back to the same handle; klass receives an
        // out pointer.
        Assert.Equal(legs, MethodInterop.method_get_from_reflection(MethodInterop.method_get_object(legs, pet), (nint)(&klass)));
        nint name;
        // The name is written as a UTF-8 buffer allocated with CoTaskMem, which the caller frees
        // afterwards.
        MethodInterop.method_full_name(legs, pet, (nint)(&name));
        Assert.Equal("Pet:Legs (System.Int32,System.String)", Marshal.PtrToStringUTF8(name));
        Marshal.FreeCoTaskMem(name);
    }

    [Fact]
    public void ObjectQueries_CreateTestAndResolveTheOverride()
    {
        var cat = ObjectInterop.object_new(typeof(Cat).TypeHandle.Value);
        // isinst returns the same object pointer when the object is an instance of the given type.
        Assert.Equal(cat, ObjectInterop.object_isinst(cat, typeof(Pet).TypeHandle.Value));
        Assert.Equal(typeof(Cat).TypeHandle.Value, ObjectInterop.object_get_class(cat));
        nint declaring;
        // Looking up the base Speak on a Cat resolves to Cat's override and reports Cat as the
        // declaring class.
        var speak = ObjectInterop.object_get_virtual_method(cat, typeof(Pet).GetMethod("Speak").MethodHandle.Value, typeof(Pet).TypeHandle.Value, (nint)(&declaring));
        Assert.Equal(typeof(Cat).GetMethod("Speak").MethodHandle.Value, speak);
        Assert.Equal(typeof(Cat).TypeHandle.Value, declaring);
    }

    [Fact]
    public void ObjectTransfer_CopiesEachRootIntoTheDestinationRootAtItsIndex()
    {
        var transfer = ObjectTransferInterop.create_codereload_object_transfer();
        var (destination, other) = (new Pet(), new Pet());
        var source = H(new Cat { Name = "Tom" });
        var roots = stackalloc ObjectTransferInterop.ObjectTransferRoot[2];
        // Only index 1 is set, pairing instance id 9 with the Cat named Tom.
        roots[1] = new ObjectTransferInterop.ObjectTransferRoot { InstanceId = 9, InstanceGcHandle = source };
        ObjectTransferInterop.register_transfer_roots(transfer, (nint)roots, 2);
        var destinations = stackalloc ObjectTransferInterop.ObjectTransferRoot[2];
        // Destination index 0 (id 8) has no source root, so other.Name must remain null.
        destinations[0] = new ObjectTransferInterop.ObjectTransferRoot { InstanceId = 8, InstanceGcHandle = H(other) };
        destinations[1] = new ObjectTransferInterop.ObjectTransferRoot { InstanceId = 9, InstanceGcHandle = H(destination) };
        // The code-reload context is passed as a handle to a new CodeReloadContext.
        ObjectTransferInterop.transfer(transfer, H(new CodeReloadContext()), (nint)destinations, 2);
        ObjectTransferInterop.destroy_codereload_object_transfer(transfer);
        // Name moved from the Cat root to the Pet at the same index and id, and nowhere else.
        Assert.Equal(("Tom", null), (destination.Name, other.Name));
    }

    [Fact]
    public void ObjectTransfer_ErrorPathsThrowAsWritten()
    {
        var transfer = ObjectTransferInterop.create_codereload_object_transfer();
        var context = H(new CodeReloadContext());
        // A zero transfer pointer is rejected as null.
        Assert.Throws<ArgumentNullException>(() => ObjectTransferInterop.register_transfer_roots(0, 0, 0));
        // Destroying a handle that does not hold a transfer object is rejected.
        Assert.Throws<ArgumentException>(() => ObjectTransferInterop.destroy_codereload_object_transfer(context));
        // Checked before registration: a transfer with no registered roots throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => ObjectTransferInterop.transfer(transfer, context, 0, 0));
        ObjectTransferInterop.register_transfer_roots(transfer, 0, 0);
        // With zero roots registered, requesting one destination is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => ObjectTransferInterop.transfer(transfer, context, 0, 1));
        // Passing the transfer handle where the context belongs is rejected.
        Assert.Throws<ArgumentException>(() => ObjectTransferInterop.transfer(transfer, transfer, 0, 0));
    }

    /// <summary>
    /// Wraps the collection as a SourceValue, reads its count and walks the adapter's enumerator.
    /// Each item is unwrapped with GetObject, so value-type items come back boxed.
    /// </summary>
    static List<object> Enumerate<TCollection, TItem>(TCollection collection, out int count) where TCollection : class, IEnumerable<TItem>
    {
        var adapter = new EnumerableClassSourceAdapter<TCollection, TItem>();
        var value = SourceValue.FromReferenceTypeOrBoxedValue(collection);
        adapter.TryGetCount(value, out count);
        var items = new List<object>();
        var enumerator = adapter.GetEnumerator(value);
        // MoveNextImpl receives the enumerator local by ref.
        while (enumerator.MoveNextImpl(ref enumerator))
            items.Add(enumerator.Current.GetObject());
        return items;
    }

    [Fact]
    public void Enumeration_WalksReferenceAndValueItemsThroughSourceValues()
    {
        Assert.Equal(new object[] { "a", "b" }, Enumerate<List<string>, string>(new List<string> { "a", "b" }, out var listCount));
        Assert.Equal(new object[] { 3, 5 }, Enumerate<LinkedList<int>, int>(new LinkedList<int>(new[] { 3, 5 }), out var linkedCount));
        // Both the List and the LinkedList report a count of 2.
        Assert.Equal((2, 2), (listCount, linkedCount));
    }

    [Fact]
    public void Warmup_RecordsAProfile_ThenTheNextStartPreparesItsMethods()
    {
        // The ScriptAssemblies path sits under a new temp folder; the recording and replaying
        // instances share it.
        var userAssemblies = Path.Combine(Directory.CreateTempSubdirectory("scripting-tests-").FullName, "ScriptAssemblies");
        var wrapper = new UnityAssemblyLoadContextWrapper("Warmup");
        var recording = StartupJitWarmup.Create(userAssemblies, null, recordProfile: true);
        recording.BeginBatch();
        var lorreLin = wrapper.LoadFromPath(s_LorreLin);
        // The batch is bracketed by BeginBatch before the load and EndBatch with the loaded
        // assemblies.
        recording.EndBatch(new[] { lorreLin });
        var settings = lorreLin.GetType("LorreLin.Settings.SettingsManager");
        // Calls a property getter on an uninitialized object, which compiles a LorreLin method for
        // the profile to record.
        settings.GetProperty("MasterVolume").GetValue(RuntimeHelpers.GetUninitializedObject(settings));
        Thread.Sleep(200);
        // waitForSave makes the call wait until the profile is saved, before the replay reads it.
        recording.StopRecording(waitForSave: true);

        using var replaying = StartupJitWarmup.Create(userAssemblies, null, recordProfile: false);
        var output = Capture(o => o.Contains("ReplayDone"), () => { replaying.BeginBatch(); replaying.EndBatch(new[] { lorreLin }); });
        // matched=1 is LorreLin found in the saved profile; prepared must be at least 1 with no
        // resolve failures.
        Assert.Contains("matched=1", output);
        Assert.Matches("ReplayDone prepared=[1-9][0-9]* resolveFailed=0", output);
        // An empty folder path yields the instance whose type is named Disabled.
        Assert.Equal("Disabled", StartupJitWarmup.Create("", null, true).GetType().Name);
    }

    [Fact]
    public void BatchPlan_ClassesAssembliesAsMatchedStaleOrUnknown_AndReplaysEachModuleOnce()
    {
        var lorreLin = typeof(LorreLin.Settings.SettingsManager).Assembly;
        var welcome = typeof(Unity.U2D.Welcome.Welcome2DScript).Assembly;
        var folder = Directory.CreateTempSubdirectory("scripting-tests-").FullName;
        // Writes anonymous profile records as JSON and loads them synchronously through Result.
        StartupJitProfile Profile(string name, params object[] assemblies)
        {
            File.WriteAllText(Path.Combine(folder, name), JsonSerializer.Serialize(assemblies));
            return StartupJitProfile.LoadAsync(Path.Combine(folder, name)).Result;
        }
        // LorreLin is listed with its real Mvid and two entries sharing token 10 under different
        // namespaces. Welcome gets a random Mvid, so it cannot match.
        var project = Profile("project.json",
            new { Name = "LorreLin", Mvid = lorreLin.ManifestModule.ModuleVersionId, Methods = new[] { new { Token = 10, MethodNamespace = "A" }, new { Token = 10, MethodNamespace = "B" } } },
            new { Name = "Unity.U2D.Welcome", Mvid = Guid.NewGuid(), Methods = new object[0] });
        // The builtin profile repeats only the A entry for LorreLin.
        var builtin = Profile("builtin.json",
            new { Name = "LorreLin", Mvid = lorreLin.ManifestModule.ModuleVersionId, Methods = new[] { new { Token = 10, MethodNamespace = "A" } } });
        var warmup = new StartupJitWarmup(null, null, null);

        var plan = warmup.PlanBatch(new[] { lorreLin, welcome, typeof(ScriptingTests).Assembly }, project, builtin);
        // LorreLin counts once as matched and once as builtin matched, Welcome as stale (Mvid
        // mismatch), and the test assembly as unknown.
        Assert.Equal((1, 1, 1, 1), (plan.Matched, plan.BuiltinMatched, plan.Stale, plan.Unknown));
        Assert.Equal(new[] { "A", "B" }, plan.Items.Select(i => i.Entry.MethodNamespace));
        // StaleAssemblies lists both the stale and the unknown assembly.
        Assert.Equal(new[] { welcome, typeof(ScriptingTests).Assembly }, plan.StaleAssemblies);
        // On the same warmup instance, LorreLin was already planned, so a second plan yields no
        // items.
        Assert.Empty(warmup.PlanBatch(new[] { lorreLin }, project, builtin).Items);
    }

    [Fact]
    public void GenericEntries_AreClosedOverTheRecordedTypeOrObject_OrSkipped()
    {
        var replayer = new StartupJitReplayer();
        var batch = new StartupJitReplayer.Batch();
        // Each entry is marked generic, uses the method's own metadata token, and carries the
        // recorded namespace string the replayer closes the method over.
        void Prepare(MethodInfo method, string methodNamespace) => replayer.Prepare(new StartupJitReplayer.WorkItem(method.Module,
            new StartupJitProfile.Entry { Token = method.MetadataToken, MethodNamespace = methodNamespace, IsGeneric = true }), batch);

        Prepare(typeof(JitBox<>).GetMethod("Get"), "JitBox`1[System.Int32]");
        Prepare(typeof(JitBox<>).GetMethod("Get"), "JitBox`1[System.__Canon]");
        Prepare(typeof(JitGenerics).GetMethod("Class"), "JitGenerics");
        Prepare(typeof(JitGenerics).GetMethod("Struct"), "JitGenerics");
        // Missing.Type cannot be resolved, so this entry should be skipped.
        Prepare(typeof(JitBox<>).GetMethod("Get"), "JitBox`1[Missing.Type]");
        // Three of the five entries are resolved and prepared, and two are skipped.
        Assert.Equal((3L, 2L, 3L), (batch.GenericResolved, batch.GenericSkipped, batch.Prepared));
    }
}
