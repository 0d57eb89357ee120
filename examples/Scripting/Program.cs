// Does the native runtime's part for 003: loads user assemblies of this build into user-code contexts,
// calls the interop entry points with handles of the classes below, drives a code reload's object
// transfer, runs the startup JIT warm-up in a project folder that it creates, unloads the contexts and
// waits for the leak detector, printing what each call returned. The leak detection switch is set in
// UNITY_DIAGNOSTIC_SWITCHES, as a host sets it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Unity.Private.Scripting;
using Unity.Private.Scripting.AssemblyLoader;
using Unity.Private.Scripting.CodeReload;
using Unity.Private.Scripting.Interop;
using Unity.Private.Scripting.ObjectTransfer;
using Unity.Private.Scripting.StartupJit;
using Unity.Scripting.AssemblyManagement;
using Unity.Scripting.ObjectTransfer;
using NativeSupport = Unity.Scripting.LowLevel;

interface IGreeter { string Greet(string name); }
class Animal { public virtual string Speak() => "..."; [Description("legs")] public int Legs(int count, string unit) => count; public static T Pick<T>(T value) => value; }
class Dog : Animal, IGreeter { public override string Speak() => "Woof"; public string Greet(string name) => "Hi " + name; public int Paws(int count, string unit) => count; }
abstract class Shape { }

static unsafe class Program
{
    /// <summary>
    /// The build output folder, from which LorreLin.dll and the UserAssemblies folder are loaded.
    /// </summary>
    static readonly string s_Bin = AppContext.BaseDirectory;
    /// <summary>
    /// Holds an object created from the second context's types after Reload returns, so that
    /// context stays reachable while Unload waits for the leak detector.
    /// </summary>
    static object s_KeptFromReload;

#pragma warning disable CS0618
    /// <summary>
    /// The Instance accessor is marked obsolete, so warning CS0618 is disabled just around this
    /// property.
    /// </summary>
    static ICurrentAssemblyLoadContext Current => ICurrentAssemblyLoadContext.Instance;
#pragma warning restore CS0618

    /// <summary>
    /// Each call allocates a normal GCHandle that keeps the object alive until the handle is freed,
    /// and returns the handle's pointer form.
    /// </summary>
    static nint H(object o) => GCHandle.ToIntPtr(GCHandle.Alloc(o));
    static nint T(Type t) => t.TypeHandle.Value;
    /// <summary>
    /// Type.GetMethod with only a name finds public methods, so each name passed here must be
    /// public and not overloaded on that type.
    /// </summary>
    static nint M(Type t, string name) => t.GetMethod(name).MethodHandle.Value;
    /// <summary>
    /// The callee receives the address of a stack slot and writes a pointer to a UTF-8 copy into
    /// it, as LowLevel.AssignStringToCoreStringAsPtr does; the text is read and the copy is freed
    /// with FreeCoTaskMem.
    /// </summary>
    static string Str(Action<nint> call) { nint slot; call((nint)(&slot)); var s = Marshal.PtrToStringUTF8(slot); Marshal.FreeCoTaskMem(slot); return s; }
    /// <summary>
    /// Prints the outcome of a call that may throw, so that one failing interop call does not end
    /// the run.
    /// </summary>
    static void Try(string what, Action call) { try { call(); Console.WriteLine($"{what}: done"); } catch (Exception e) { Console.WriteLine($"{what}: {e.GetType().Name}: {e.Message}"); } }

    /// <summary>
    /// Allocation callback for method_get_params, passed as a cdecl function pointer: it allocates
    /// count pointer-sized slots of unmanaged memory, stores the block's address in the first slot
    /// of vector and also returns it. The caller frees the block with FreeHGlobal.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    static nint* InitVector(nint vector, int count) => (nint*)(((nint*)vector)[0] = Marshal.AllocHGlobal(count * sizeof(nint)));

    static void Main()
    {
        Environment.SetEnvironmentVariable("UNITY_DIAGNOSTIC_SWITCHES", LeakDetector.k_LeakDetectionSwitch);
        CurrentAssemblyLoadContext.Initialize();
        var project = Directory.CreateTempSubdirectory("scripting-project-").FullName;
        var userAssemblies = Path.Combine(project, "ScriptAssemblies");

        Console.WriteLine("== Startup: user assemblies, recording the startup JIT profile");
        // Startup returns only a weak reference to its context, plus the GCHandle pointer of the
        // settings object that becomes the transfer source in Reload.
        var (oldContext, settings) = Startup(userAssemblies);

        Console.WriteLine("\n== Logging and validation reports");
        var debug = new ScriptingCoreDebug();
        debug.Log("a log line"); debug.LogWarning("a warning"); debug.LogError("an error"); debug.LogException(new InvalidOperationException("an exception"));
        Console.WriteLine($"switch {LeakDetector.k_LeakDetectionSwitch}: {debug.IsDiagnosticSwitchEnabled(LeakDetector.k_LeakDetectionSwitch)}, switch Other: {debug.IsDiagnosticSwitchEnabled("Other")}");
        var reporter = new StickyLogUserAssemblyValidationReporter();
        reporter.Report("LorreLin", Path.Combine(s_Bin, "LorreLin.dll"), "Missing: Unity.InputSystem 1.0");
        // These counts come from the sticky log list, read once after Report and again after
        // Clear.
        Console.WriteLine($"sticky warnings shown: {NativeSupport.Logging.StickyLogs.Count}");
        reporter.Clear();
        Console.WriteLine($"sticky warnings after the fix: {NativeSupport.Logging.StickyLogs.Count}");

        Console.WriteLine("\n== Method queries");
        var dog = typeof(Dog); var animal = typeof(Animal);
        // Legs and Pick are looked up on Animal, while speak is Dog's override, so each handle is
        // paired with its own declaring type in the calls below.
        nint legs = M(animal, "Legs"), speak = M(dog, "Speak"), pick = M(animal, "Pick");
        var attribute = (DescriptionAttribute)GCHandle.FromIntPtr(MethodInterop.method_get_attribute(legs, T(animal), T(typeof(DescriptionAttribute)))).Target;
        // This slot is zeroed before its address is passed, so the call has a defined value to
        // write an exception into.
        nint exception = 0;
        var all = (Attribute[])GCHandle.FromIntPtr(MethodInterop.method_get_attributes(legs, T(animal), &exception)).Target;
        Console.WriteLine($"attribute on Legs: {attribute.Description}; attributes: {all.Length}; has Description: {MethodInterop.method_has_attribute(legs, T(animal), T(typeof(DescriptionAttribute)))}, on Speak: {MethodInterop.method_has_attribute(speak, T(dog), T(typeof(DescriptionAttribute)))}");
        // This is a method of a closed generic type, in contrast with Pick, a generic method
        // definition, and Speak, which is neither.
        var listAdd = typeof(List<int>).GetMethod("Add").MethodHandle.Value;
        Console.WriteLine($"generic Pick<T>: {MethodInterop.method_is_generic_specific(pick, T(animal))}, inflated List<int>.Add: {MethodInterop.method_is_inflated_specific(listAdd, T(typeof(List<int>)))}, inflated Speak: {MethodInterop.method_is_inflated_specific(speak, T(dog))}");
        Console.WriteLine($"instance Speak: {MethodInterop.method_is_instance(speak, T(dog))}, instance Pick: {MethodInterop.method_is_instance(pick, T(animal))}");
        var reflection = MethodInterop.method_get_object(speak, T(dog));
        nint klass;
        // The handle of the reflection object is turned back into a method handle, and its class
        // is written into klass; both are compared with what was passed in.
        var back = MethodInterop.method_get_from_reflection(reflection, (nint)(&klass));
        Console.WriteLine($"reflection object: {GCHandle.FromIntPtr(reflection).Target}; back: same method {back == speak}, class {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(klass)).Name}");
        Console.WriteLine($"Legs returns {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(MethodInterop.method_get_return_type(legs, T(animal)))).Name}, argument 1 {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(MethodInterop.method_get_nth_argument_type(legs, T(animal), 1))).Name}, argument 2 {MethodInterop.method_get_nth_argument_type(legs, T(animal), 2)}, {MethodInterop.method_get_param_count(legs, T(animal))} parameters");
        var vector = stackalloc nint[1];
        MethodInterop.method_get_params(legs, T(animal), (nint)vector, &InitVector);
        Console.WriteLine($"parameters of Legs: {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(((nint*)vector[0])[0])).Name}, {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(((nint*)vector[0])[1])).Name}");
        Marshal.FreeHGlobal(vector[0]);
        Console.WriteLine($"signature Legs == Paws: {MethodInterop.method_signature_is_equal(legs, T(animal), M(dog, "Paws"), T(dog))}, Legs == Speak: {MethodInterop.method_signature_is_equal(legs, T(animal), speak, T(dog))}");
        Console.WriteLine($"name: {Str(s => MethodInterop.method_get_name(legs, T(animal), s))}; full name: {Str(s => MethodInterop.method_full_name(legs, T(animal), s))}");

        Console.WriteLine("\n== Object queries");
        // This is a GCHandle pointer, not the object; its Target is the new Dog.
        var created = ObjectInterop.object_new(T(dog));
        Console.WriteLine($"object_new Dog: {GCHandle.FromIntPtr(created).Target}, abstract Shape: {ObjectInterop.object_new(T(typeof(Shape)))}, handle: {GCHandle.FromIntPtr(ObjectInterop.object_new_handle(T(dog))).Target}");
        // On success isinst hands back the same handle, so the test is a comparison with created.
        Console.WriteLine($"isinst Animal: {ObjectInterop.object_isinst(created, T(animal)) == created}, isinst string: {ObjectInterop.object_isinst(created, T(typeof(string)))}; class: {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(ObjectInterop.object_get_class(created))).Name}");
        nint declaring;
        // Both lookups write the declaring class into the same slot, so the class printed below
        // comes from the Greet lookup.
        var speakOfDog = ObjectInterop.object_get_virtual_method(created, M(animal, "Speak"), T(animal), (nint)(&declaring));
        var greet = ObjectInterop.object_get_virtual_method(created, M(typeof(IGreeter), "Greet"), T(typeof(IGreeter)), (nint)(&declaring));
        Console.WriteLine($"virtual Animal.Speak on a Dog: {MethodBase.GetMethodFromHandle(RuntimeMethodHandle.FromIntPtr(speakOfDog)).DeclaringType.Name}.Speak; IGreeter.Greet: {MethodBase.GetMethodFromHandle(RuntimeMethodHandle.FromIntPtr(greet))} in {Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(declaring)).Name}");

        Console.WriteLine("\n== Enumerating collections through source values");
        Enumerate(new EnumerableClassSourceAdapter<List<string>, string>(), new List<string> { "one", "two" });
        Enumerate(new EnumerableClassSourceAdapter<HashSet<int>, int>(), new HashSet<int> { 3, 5, 8 });

        Console.WriteLine("\n== Code reload: next start replays the profile, objects transfer");
        var newContext = Reload(userAssemblies, settings);

        Console.WriteLine("\n== Unload and leak detection (an object of the reloaded code is still held)");
        Unload(oldContext, newContext);

        Console.WriteLine("\n== Warm-up without a user assemblies path");
        Console.WriteLine($"Create(\"\"): {StartupJitWarmup.Create("", s_Bin, true).GetType().Name}");
    }

    /// <summary>
    /// With NoInlining, the context and the assemblies it loads are referenced only from this
    /// frame, which is gone once the method returns. Main then holds no strong reference that would
    /// stop the context from unloading.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static (WeakReference<UnityAssemblyLoadContextWrapper>, nint) Startup(string userAssemblies)
    {
        var warmup = StartupJitWarmup.Create(userAssemblies, s_Bin, recordProfile: true);
        var context = new UnityAssemblyLoadContextWrapper("UserCode-1");
        nint settings;
        // Loads between BeginBatch and EndBatch run with this context as the contextual reflection
        // context. EndBatch is then given the assemblies the context now holds.
        using (context.UnderlyingAssemblyLoadContext.EnterContextualReflection())
        {
            warmup.BeginBatch();
            var lorreLin = Current.LoadFromPath(Path.Combine(s_Bin, "LorreLin.dll"));
            Console.WriteLine($"LoadFromPath: {lorreLin.GetName().Name} in {System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(lorreLin).Name}; again gives the same: {ReferenceEquals(lorreLin, Current.LoadFromPath(Path.Combine(s_Bin, "LorreLin.dll")))}");
            using (var stream = File.OpenRead(Path.Combine(s_Bin, "UserAssemblies", "Unity.U2D.Welcome.dll")))
                Console.WriteLine($"LoadFromStream: {Current.LoadFromStream(stream, null).GetName().Name}");
            var loaded = Current.GetLoadedAssemblies();
            // Only the first three names are printed, in the order GetLoadedAssemblies returns
            // them.
            Console.WriteLine($"loaded: {loaded.Count}, nearest first: {string.Join(", ", loaded.Take(3).Select(a => a.GetName().Name))}, ...");
            Console.WriteLine($"in user code context: LorreLin {Current.IsAssemblyInUserCodeALC(lorreLin)}, Scripting {Current.IsAssemblyInUserCodeALC(typeof(Program).Assembly)}");
            warmup.EndBatch(context.Assemblies.ToList());

            // The first frames run user code, which the recorder sees compiled.
            var manager = lorreLin.GetType("LorreLin.Settings.SettingsManager");
            settings = ObjectInterop.object_new(T(manager));
            manager.GetField("masterVolume", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GCHandle.FromIntPtr(settings).Target, 0.25f);
            foreach (var property in manager.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                property.GetValue(GCHandle.FromIntPtr(settings).Target);
        }
        Thread.Sleep(200);
        warmup.StopRecording(waitForSave: true);
        warmup.Dispose();
        return (new WeakReference<UnityAssemblyLoadContextWrapper>(context), settings);
    }

    /// <summary>
    /// The collection is wrapped as a SourceValue, and both the count and the items are read
    /// through the adapter rather than from the collection itself.
    /// </summary>
    static void Enumerate<TCollection, TItem>(EnumerableClassSourceAdapter<TCollection, TItem> adapter, TCollection collection) where TCollection : class, IEnumerable<TItem>
    {
        var value = SourceValue.FromReferenceTypeOrBoxedValue(collection);
        adapter.TryGetCount(value, out var count);
        var items = new List<object>();
        var enumerator = adapter.GetEnumerator(value);
        // MoveNextImpl gets the local by ref, so whatever it advances is kept in that variable for
        // Current and for the next call.
        while (enumerator.MoveNextImpl(ref enumerator))
            items.Add(enumerator.Current.GetObject());
        // Splitting on the backtick drops the generic arity suffix, so "List`1" prints as "List".
        Console.WriteLine($"{typeof(TCollection).Name.Split('`')[0]}<{typeof(TItem).Name}>: count {count}, items {string.Join(", ", items)}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static WeakReference<UnityAssemblyLoadContextWrapper> Reload(string userAssemblies, nint settings)
    {
        // recordProfile is false here, so this warm-up uses the profile that Startup saved instead
        // of recording a new one.
        using var warmup = StartupJitWarmup.Create(userAssemblies, s_Bin, recordProfile: false);
        var context = new UnityAssemblyLoadContextWrapper("UserCode-2");
        object destination;
        using (context.UnderlyingAssemblyLoadContext.EnterContextualReflection())
        {
            warmup.BeginBatch();
            var lorreLin = Current.LoadFromPath(Path.Combine(s_Bin, "LorreLin.dll"));
            // The handler resolves only Unity.U2D.Welcome, from the UserAssemblies folder into the
            // new context; it returns null for every other name. It is attached just for the one
            // LoadFromAssemblyName call and then removed.
            Func<AssemblyName, Assembly> resolve = name => name.Name == "Unity.U2D.Welcome" ? context.LoadFromPath(Path.Combine(s_Bin, "UserAssemblies", name.Name + ".dll")) : null;
            Current.AssemblyResolve += resolve;
            Console.WriteLine($"AssemblyResolve: {context.UnderlyingAssemblyLoadContext.LoadFromAssemblyName(new AssemblyName("Unity.U2D.Welcome")).GetName().Name}");
            Current.AssemblyResolve -= resolve;
            warmup.EndBatch(context.Assemblies.ToList());
            // A new SettingsManager from the reloaded LorreLin, in context UserCode-2; it is the
            // object the old settings should transfer into.
            destination = GCHandle.FromIntPtr(ObjectInterop.object_new(T(lorreLin.GetType("LorreLin.Settings.SettingsManager")))).Target;
        }
        Thread.Sleep(500); // the replay runs in the background
        warmup.DiscardPending();

        // The three transfer calls run in order: with no roots registered, with one destination
        // for two roots, and with two destinations. Try prints what each one gives.
        var transfer = ObjectTransferInterop.create_codereload_object_transfer();
        var reload = H(new CodeReloadContext());
        Try("transfer before register", () => ObjectTransferInterop.transfer(transfer, reload, 0, 2));
        // stackalloc memory is zeroed here, since SkipLocalsInit is not applied, so roots[1] has
        // InstanceId 0 and a zero handle.
        var roots = stackalloc ObjectTransferInterop.ObjectTransferRoot[2];
        roots[0] = new ObjectTransferInterop.ObjectTransferRoot { InstanceId = 7, InstanceGcHandle = settings };
        ObjectTransferInterop.register_transfer_roots(transfer, (nint)roots, 2);
        Try("transfer with 1 destination for 2 roots", () => ObjectTransferInterop.transfer(transfer, reload, 0, 1));
        var destinations = stackalloc ObjectTransferInterop.ObjectTransferRoot[2];
        destinations[0] = new ObjectTransferInterop.ObjectTransferRoot { InstanceId = 7, InstanceGcHandle = H(destination) };
        var destinationsPointer = (nint)destinations;
        Try("transfer", () => ObjectTransferInterop.transfer(transfer, reload, destinationsPointer, 2));
        // The context name shows that the destination's type comes from the reloaded LorreLin, not
        // the first one.
        Console.WriteLine($"MasterVolume after transfer: {destination.GetType().GetProperty("MasterVolume").GetValue(destination)} (in {System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(destination.GetType().Assembly).Name})");
        Try("destroy a zero handle", () => ObjectTransferInterop.destroy_codereload_object_transfer(0));
        Try("destroy", () => ObjectTransferInterop.destroy_codereload_object_transfer(transfer));
        // The three GCHandles allocated by H and object_new are freed here. The transfer object
        // itself is released by the destroy call above.
        GCHandle.FromIntPtr(reload).Free();
        GCHandle.FromIntPtr(destinations[0].InstanceGcHandle).Free();
        GCHandle.FromIntPtr(settings).Free();
        // Keeping this object reachable keeps UserCode-2's types in use, so that context is the
        // one expected to stay alive during leak detection.
        s_KeptFromReload = destination;
        return new WeakReference<UnityAssemblyLoadContextWrapper>(context);
    }

    /// <summary>
    /// With NoInlining, the wrapper locals die with this frame, leaving only the weak handles it
    /// returns.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static List<GCHandle> UnloadAll(params WeakReference<UnityAssemblyLoadContextWrapper>[] contexts)
    {
        var handles = new List<GCHandle>();
        foreach (var context in contexts)
        {
            // Each context must still be alive here, since the wrapper is used without a null
            // check.
            context.TryGetTarget(out var wrapper);
            // The weak handle points at the underlying AssemblyLoadContext rather than the
            // wrapper, so the detector sees whether the context itself has been collected.
            handles.Add(GCHandle.Alloc(wrapper.UnderlyingAssemblyLoadContext, GCHandleType.Weak));
            context.Unload();
        }
        return handles;
    }

    static void Unload(params WeakReference<UnityAssemblyLoadContextWrapper>[] contexts)
    {
        using var detector = new LeakDetector();
        detector.QueueAssemblyLoadContextForLeakDetection(UnloadAll(contexts));
        using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(3));
        // For up to three seconds the loop collects, waits for finalizers and pauses 200 ms per
        // round. Unloading a collectible context can take several collections, and this also gives
        // the detector time to check before it is disposed.
        while (!wait.IsCancellationRequested)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            TaskExtensions.DelayIgnoreCancelled(TimeSpan.FromMilliseconds(200), wait.Token).Wait();
        }
    }
}
