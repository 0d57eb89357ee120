/*
 * Registers the 2D physics package's serializable types with UnityEngine.TypeManagerV2, so each
 * type can be found by a string key. Most types also get a factory that builds them. Each type
 * with a factory has two methods: a Create method that returns a new instance as object, and a
 * Register method. The Register method passes the type handle, the key and the Create method's
 * address to RegisterFactory. Five types go through RegisterType and get no factory. Register
 * opens one registration scope for this class, runs every per-type Register in a fixed order, and
 * then calls FIcx7, FI9Hu, FLnvX and FLizC inside the same scope.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Scripting;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

internal static partial class Unity__U2D__Physics__SFR
{
    // Called at the end of Register; with no implementing declaration, the calls compile to nothing.
    static partial void FIcx7();
    static partial void FI9Hu();
    static partial void FLnvX();
    static partial void FLizC();

    /// <summary>
    /// Factory for PhysicsAreaDefinition. It takes no arguments and builds the object with the
    /// parameterless constructor, so the type must keep an accessible one or this line stops
    /// compiling. The return type is object because RegisterPhysicsAreaDefinition casts this method
    /// to delegate*&lt;object&gt;.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsAreaDefinition))]
    private static object CreatePhysicsAreaDefinition() => new Unity.U2D.Physics.Assets.PhysicsAreaDefinition();
    
    
    /// <summary>
    /// Builds the key from the prefix Unity__U2D__Physics, then four underscores, then the full
    /// type name with every dot replaced by two underscores. For example,
    /// Unity.U2D.Physics.Assets.PhysicsAreaDefinition becomes
    /// Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsAreaDefinition. The address of
    /// CreatePhysicsAreaDefinition is taken as a function pointer and cast through void* to IntPtr.
    /// That needs the unsafe modifier, and the target must stay static for &amp; to apply to it.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsAreaDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsAreaDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsAreaDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaDefinition), 0);
    
    /// <summary>
    /// Creates a PhysicsCapsuleGeometry with no arguments. If the type is a struct, returning it as
    /// object boxes a fresh copy on each call.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsCapsuleGeometry))]
    private static object CreatePhysicsCapsuleGeometry() => new Unity.U2D.Physics.Assets.PhysicsCapsuleGeometry();
    
    
    /// <summary>
    /// Registers PhysicsCapsuleGeometry under a key ending in __Assets__PhysicsCapsuleGeometry. The
    /// factory stored under this key builds only PhysicsCapsuleGeometry, so the key, the type
    /// handle and the Create pointer all have to name the same type.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsCapsuleGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsCapsuleGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsCapsuleGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsCapsuleGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsCapsuleGeometry), 0);
    
    /// <summary>
    /// Zero-argument factory for PhysicsChainSegmentGeometry. Each call runs new, so two calls
    /// never hand back the same instance.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsChainSegmentGeometry))]
    private static object CreatePhysicsChainSegmentGeometry() => new Unity.U2D.Physics.Assets.PhysicsChainSegmentGeometry();
    
    
    /// <summary>
    /// AggressiveInlining asks the JIT to fold this one-line method into Register, so the split
    /// into per-type methods need not cost an extra call. The key ends in
    /// __Assets__PhysicsChainSegmentGeometry.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsChainSegmentGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsChainSegmentGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsChainSegmentGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsChainSegmentGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsChainSegmentGeometry), 0);
    
    /// <summary>
    /// Factory for PhysicsCircleGeometry. This method sets no fields itself, so the instance holds
    /// only what the parameterless constructor and field initialisers give it.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsCircleGeometry))]
    private static object CreatePhysicsCircleGeometry() => new Unity.U2D.Physics.Assets.PhysicsCircleGeometry();
    
    
    /// <summary>
    /// Registers PhysicsCircleGeometry under ...__Assets__PhysicsCircleGeometry. The key is a
    /// literal, so renaming the type or moving its namespace leaves this string on the old name
    /// while typeof follows the new one.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsCircleGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsCircleGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsCircleGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsCircleGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsCircleGeometry), 0);
    
    /// <summary>
    /// Factory for the Assets-namespace PhysicsCompositeGeometry. It is a different type from
    /// PhysicsAreaComposite.CompositeGeometry further down, which has its own factory.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsCompositeGeometry))]
    private static object CreatePhysicsCompositeGeometry() => new Unity.U2D.Physics.Assets.PhysicsCompositeGeometry();
    
    
    /// <summary>
    /// The key ends in __Assets__PhysicsCompositeGeometry. The nested type's key ends in
    /// __PhysicsAreaComposite__CompositeGeometry, so the two types named CompositeGeometry get
    /// distinct keys.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsCompositeGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsCompositeGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsCompositeGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsCompositeGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsCompositeGeometry), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintDistanceDefinition. It is the first of seven constraint
    /// definition types in the Assets namespace (Distance, Fixed, Hinge, Ignore, Relative, Slider,
    /// Wheel), and each has an identical Create/Register pair.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintDistanceDefinition))]
    private static object CreatePhysicsConstraintDistanceDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintDistanceDefinition();
    
    
    /// <summary>
    /// Registers PhysicsConstraintDistanceDefinition under
    /// ...__Assets__PhysicsConstraintDistanceDefinition. PhysicsConstraintDistance, outside Assets,
    /// is registered later under its own key.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintDistanceDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintDistanceDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintDistanceDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintDistanceDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintDistanceDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintFixedDefinition. In every Create method in this class, the
    /// StubBodyIfTypeNotUsed attribute names the same type that the body constructs.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintFixedDefinition))]
    private static object CreatePhysicsConstraintFixedDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintFixedDefinition();
    
    
    /// <summary>
    /// The handle comes from typeof(...).TypeHandle, a RuntimeTypeHandle, so the type manager
    /// receives the runtime type identity alongside the key string
    /// ...__Assets__PhysicsConstraintFixedDefinition.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintFixedDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintFixedDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintFixedDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintFixedDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintFixedDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintHingeDefinition. RegisterPhysicsConstraintHingeDefinition takes
    /// this method's address as delegate*&lt;object&gt;, so adding parameters or changing the
    /// return type breaks that cast.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintHingeDefinition))]
    private static object CreatePhysicsConstraintHingeDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintHingeDefinition();
    
    
    /// <summary>
    /// Registers PhysicsConstraintHingeDefinition with the key suffix
    /// __Assets__PhysicsConstraintHingeDefinition and a pointer to
    /// CreatePhysicsConstraintHingeDefinition.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintHingeDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintHingeDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintHingeDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintHingeDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintHingeDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintIgnoreDefinition. It is private and is reached through the
    /// pointer passed to RegisterFactory rather than by a call site in this class.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintIgnoreDefinition))]
    private static object CreatePhysicsConstraintIgnoreDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintIgnoreDefinition();
    
    
    /// <summary>
    /// Registers PhysicsConstraintIgnoreDefinition under
    /// ...__Assets__PhysicsConstraintIgnoreDefinition.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintIgnoreDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintIgnoreDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintIgnoreDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintIgnoreDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintIgnoreDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintRelativeDefinition. It returns a new default-constructed
    /// instance as object.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintRelativeDefinition))]
    private static object CreatePhysicsConstraintRelativeDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintRelativeDefinition();
    
    
    /// <summary>
    /// Registers PhysicsConstraintRelativeDefinition. Its key suffix
    /// __Assets__PhysicsConstraintRelativeDefinition follows the dot-to-double-underscore rule.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintRelativeDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintRelativeDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintRelativeDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintRelativeDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintRelativeDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintSliderDefinition, built with its parameterless constructor.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintSliderDefinition))]
    private static object CreatePhysicsConstraintSliderDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintSliderDefinition();
    
    
    /// <summary>
    /// Registers PhysicsConstraintSliderDefinition under
    /// ...__Assets__PhysicsConstraintSliderDefinition, with CreatePhysicsConstraintSliderDefinition
    /// as its factory.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintSliderDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintSliderDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintSliderDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintSliderDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintSliderDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintWheelDefinition, the last of the seven constraint definition
    /// types.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintWheelDefinition))]
    private static object CreatePhysicsConstraintWheelDefinition() => new Unity.U2D.Physics.Assets.PhysicsConstraintWheelDefinition();
    
    
    /// <summary>
    /// Registers PhysicsConstraintWheelDefinition. The runtime PhysicsConstraintWheel gets a
    /// separate key without the __Assets segment.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintWheelDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintWheelDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsConstraintWheelDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsConstraintWheelDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintWheelDefinition), 0);
    
    /// <summary>
    /// Factory for the Assets-namespace PhysicsContactFilter. It returns a new instance on each
    /// call.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsContactFilter))]
    private static object CreatePhysicsContactFilter() => new Unity.U2D.Physics.Assets.PhysicsContactFilter();
    
    
    /// <summary>
    /// Registers PhysicsContactFilter under ...__Assets__PhysicsContactFilter.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsContactFilter))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsContactFilter() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsContactFilter).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsContactFilter", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsContactFilter), 0);
    
    /// <summary>
    /// Factory for PhysicsContourGroupGeometry in the Assets namespace. It is separate from
    /// ContourGroupGeometry in Unity.U2D.Physics, which has its own Create method.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsContourGroupGeometry))]
    private static object CreatePhysicsContourGroupGeometry() => new Unity.U2D.Physics.Assets.PhysicsContourGroupGeometry();
    
    
    /// <summary>
    /// The key ends in __Assets__PhysicsContourGroupGeometry. The __Assets segment is what keeps it
    /// apart from the key of ContourGroupGeometry.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsContourGroupGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsContourGroupGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsContourGroupGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsContourGroupGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsContourGroupGeometry), 0);
    
    /// <summary>
    /// Factory for the Assets-namespace PhysicsPathGeometry. The similarly named PathGeometry in
    /// Unity.U2D.Physics has no factory in this class.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsPathGeometry))]
    private static object CreatePhysicsPathGeometry() => new Unity.U2D.Physics.Assets.PhysicsPathGeometry();
    
    
    /// <summary>
    /// Registers PhysicsPathGeometry through RegisterFactory. PathGeometry is registered later
    /// through RegisterType with no factory pointer.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsPathGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsPathGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsPathGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsPathGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsPathGeometry), 0);
    
    /// <summary>
    /// Factory for PhysicsPolygonGeometry, constructed with no arguments and returned as object.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsPolygonGeometry))]
    private static object CreatePhysicsPolygonGeometry() => new Unity.U2D.Physics.Assets.PhysicsPolygonGeometry();
    
    
    /// <summary>
    /// Registers PhysicsPolygonGeometry under ...__Assets__PhysicsPolygonGeometry.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsPolygonGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsPolygonGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsPolygonGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsPolygonGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsPolygonGeometry), 0);
    
    /// <summary>
    /// Factory for PhysicsPoseDefinition in the Assets namespace. PhysicsPose itself gets its own
    /// pair further down.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsPoseDefinition))]
    private static object CreatePhysicsPoseDefinition() => new Unity.U2D.Physics.Assets.PhysicsPoseDefinition();
    
    
    /// <summary>
    /// Registers PhysicsPoseDefinition. Its key suffix is __Assets__PhysicsPoseDefinition, while
    /// PhysicsPose's key ends in __Unity__U2D__Physics__PhysicsPose.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsPoseDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsPoseDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsPoseDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsPoseDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsPoseDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsSegmentGeometry in the Assets namespace.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSegmentGeometry))]
    private static object CreatePhysicsSegmentGeometry() => new Unity.U2D.Physics.Assets.PhysicsSegmentGeometry();
    
    
    /// <summary>
    /// Registers PhysicsSegmentGeometry under ...__Assets__PhysicsSegmentGeometry.
    /// PhysicsAreaSegment is a different type with its own key.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSegmentGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsSegmentGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsSegmentGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsSegmentGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsSegmentGeometry), 0);
    
    /// <summary>
    /// Factory for PhysicsSimulationDefinition. It returns a new default instance each time it is
    /// called.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSimulationDefinition))]
    private static object CreatePhysicsSimulationDefinition() => new Unity.U2D.Physics.Assets.PhysicsSimulationDefinition();
    
    
    /// <summary>
    /// Registers PhysicsSimulationDefinition under ...__Assets__PhysicsSimulationDefinition.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSimulationDefinition))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsSimulationDefinition() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsSimulationDefinition).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsSimulationDefinition", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsSimulationDefinition), 0);
    
    /// <summary>
    /// Factory for PhysicsSimulationWorld in the Assets namespace.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSimulationWorld))]
    private static object CreatePhysicsSimulationWorld() => new Unity.U2D.Physics.Assets.PhysicsSimulationWorld();
    
    
    /// <summary>
    /// Registers PhysicsSimulationWorld. It and PhysicsSimulationDefinition, just above, share the
    /// same ...__Assets__PhysicsSimulation key stem and differ only in the ending.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSimulationWorld))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsSimulationWorld() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsSimulationWorld).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsSimulationWorld", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsSimulationWorld), 0);
    
    /// <summary>
    /// Factory for PhysicsSurfaceMaterial, the last Assets-namespace type in this class.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSurfaceMaterial))]
    private static object CreatePhysicsSurfaceMaterial() => new Unity.U2D.Physics.Assets.PhysicsSurfaceMaterial();
    
    
    /// <summary>
    /// Registers PhysicsSurfaceMaterial under ...__Assets__PhysicsSurfaceMaterial. The keys that
    /// follow drop the __Assets segment.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.Assets.PhysicsSurfaceMaterial))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsSurfaceMaterial() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.Assets.PhysicsSurfaceMaterial).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsSurfaceMaterial", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsSurfaceMaterial), 0);
    
    /// <summary>
    /// Factory for ContourGeometry, which sits directly in Unity.U2D.Physics. The same type is also
    /// the element type of EnsureContourGeometryList below.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.ContourGeometry))]
    private static object CreateContourGeometry() => new Unity.U2D.Physics.ContourGeometry();
    
    
    /// <summary>
    /// With no Assets namespace, the key is the prefix, four underscores, then
    /// Unity__U2D__Physics__ContourGeometry, giving
    /// Unity__U2D__Physics____Unity__U2D__Physics__ContourGeometry.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.ContourGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterContourGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.ContourGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__ContourGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreateContourGeometry), 0);
    
    /// <summary>
    /// Factory for ContourGroupGeometry in Unity.U2D.Physics. It is built with the parameterless
    /// constructor.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.ContourGroupGeometry))]
    private static object CreateContourGroupGeometry() => new Unity.U2D.Physics.ContourGroupGeometry();
    
    
    /// <summary>
    /// Registers ContourGroupGeometry under ...____Unity__U2D__Physics__ContourGroupGeometry.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.ContourGroupGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterContourGroupGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.ContourGroupGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__ContourGroupGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreateContourGroupGeometry), 0);
    
    /// <summary>
    /// PathGeometry goes through RegisterType, which receives only the handle, the key and the
    /// trailing argument, with no factory pointer, so no Create method exists for it here. Giving
    /// it one would mean adding a CreatePathGeometry and switching this call to RegisterFactory.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PathGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPathGeometry() => UnityEngine.TypeManagerV2.RegisterType(typeof(Unity.U2D.Physics.PathGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PathGeometry", 0);
    
    /// <summary>
    /// Factory for ContactBeginUnityEvent, a type nested inside PhysicsArea. new works here because
    /// the nested type is reachable as PhysicsArea.ContactBeginUnityEvent.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.ContactBeginUnityEvent))]
    private static object CreateContactBeginUnityEvent() => new Unity.U2D.Physics.PhysicsArea.ContactBeginUnityEvent();
    
    
    /// <summary>
    /// For nested types the key uses two underscores at the nesting step as well:
    /// PhysicsArea.ContactBeginUnityEvent becomes ...__PhysicsArea__ContactBeginUnityEvent, the
    /// same separator used between namespace parts.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.ContactBeginUnityEvent))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterContactBeginUnityEvent() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsArea.ContactBeginUnityEvent).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsArea__ContactBeginUnityEvent", (System.IntPtr)(void*)(delegate*<object>)(&CreateContactBeginUnityEvent), 0);
    
    /// <summary>
    /// Factory for ContactEndUnityEvent, nested in PhysicsArea. It returns a new instance as
    /// object.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.ContactEndUnityEvent))]
    private static object CreateContactEndUnityEvent() => new Unity.U2D.Physics.PhysicsArea.ContactEndUnityEvent();
    
    
    /// <summary>
    /// Registers ContactEndUnityEvent under ...__PhysicsArea__ContactEndUnityEvent.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.ContactEndUnityEvent))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterContactEndUnityEvent() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsArea.ContactEndUnityEvent).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsArea__ContactEndUnityEvent", (System.IntPtr)(void*)(delegate*<object>)(&CreateContactEndUnityEvent), 0);
    
    /// <summary>
    /// LayerSettings, nested in PhysicsArea, is registered by handle and the key
    /// ...__PhysicsArea__LayerSettings only. No factory is passed, so this class supplies no way to
    /// construct it.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.LayerSettings))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterLayerSettings() => UnityEngine.TypeManagerV2.RegisterType(typeof(Unity.U2D.Physics.PhysicsArea.LayerSettings).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsArea__LayerSettings", 0);
    
    /// <summary>
    /// Factory for TriggerBeginUnityEvent, nested in PhysicsArea.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.TriggerBeginUnityEvent))]
    private static object CreateTriggerBeginUnityEvent() => new Unity.U2D.Physics.PhysicsArea.TriggerBeginUnityEvent();
    
    
    /// <summary>
    /// Registers TriggerBeginUnityEvent under ...__PhysicsArea__TriggerBeginUnityEvent with its
    /// Create pointer.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.TriggerBeginUnityEvent))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterTriggerBeginUnityEvent() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsArea.TriggerBeginUnityEvent).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsArea__TriggerBeginUnityEvent", (System.IntPtr)(void*)(delegate*<object>)(&CreateTriggerBeginUnityEvent), 0);
    
    /// <summary>
    /// Factory for TriggerEndUnityEvent, the fourth event type nested in PhysicsArea that gets a
    /// factory here.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.TriggerEndUnityEvent))]
    private static object CreateTriggerEndUnityEvent() => new Unity.U2D.Physics.PhysicsArea.TriggerEndUnityEvent();
    
    
    /// <summary>
    /// Registers TriggerEndUnityEvent under ...__PhysicsArea__TriggerEndUnityEvent.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea.TriggerEndUnityEvent))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterTriggerEndUnityEvent() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsArea.TriggerEndUnityEvent).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsArea__TriggerEndUnityEvent", (System.IntPtr)(void*)(delegate*<object>)(&CreateTriggerEndUnityEvent), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaCapsule. It is built with no arguments, so any setup beyond the
    /// constructor happens elsewhere.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaCapsule))]
    private static object CreatePhysicsAreaCapsule() => new Unity.U2D.Physics.PhysicsAreaCapsule();
    
    
    /// <summary>
    /// Registers PhysicsAreaCapsule. Its key ends in __Unity__U2D__Physics__PhysicsAreaCapsule,
    /// with no __Assets segment.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaCapsule))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaCapsule() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaCapsule).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaCapsule", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaCapsule), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaCircle. It returns a fresh instance per call.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaCircle))]
    private static object CreatePhysicsAreaCircle() => new Unity.U2D.Physics.PhysicsAreaCircle();
    
    
    /// <summary>
    /// Registers PhysicsAreaCircle under ...__PhysicsAreaCircle.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaCircle))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaCircle() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaCircle).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaCircle", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaCircle), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaComposite. Its nested CompositeGeometry, CompositeLayer and
    /// CompositeSettings are registered right after it.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite))]
    private static object CreatePhysicsAreaComposite() => new Unity.U2D.Physics.PhysicsAreaComposite();
    
    
    /// <summary>
    /// Registers PhysicsAreaComposite under ...__PhysicsAreaComposite. This key is a prefix of the
    /// keys of its nested types, which append __CompositeGeometry and similar endings.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaComposite() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaComposite).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaComposite", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaComposite), 0);
    
    /// <summary>
    /// Factory for the nested PhysicsAreaComposite.CompositeGeometry. It is written with its full
    /// name to keep it apart from Assets.PhysicsCompositeGeometry.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeGeometry))]
    private static object CreateCompositeGeometry() => new Unity.U2D.Physics.PhysicsAreaComposite.CompositeGeometry();
    
    
    /// <summary>
    /// Registers CompositeGeometry under ...__PhysicsAreaComposite__CompositeGeometry.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeGeometry))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterCompositeGeometry() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeGeometry).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaComposite__CompositeGeometry", (System.IntPtr)(void*)(delegate*<object>)(&CreateCompositeGeometry), 0);
    
    /// <summary>
    /// CompositeLayer gets a RegisterType call with no factory, yet EnsureCompositeLayerList below
    /// still works with lists of it. Element storage and element construction are handled through
    /// separate paths.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeLayer))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterCompositeLayer() => UnityEngine.TypeManagerV2.RegisterType(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeLayer).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaComposite__CompositeLayer", 0);
    
    /// <summary>
    /// CompositeSettings is registered by handle and key
    /// ...__PhysicsAreaComposite__CompositeSettings only, with no Create method.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeSettings))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterCompositeSettings() => UnityEngine.TypeManagerV2.RegisterType(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeSettings).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaComposite__CompositeSettings", 0);
    
    /// <summary>
    /// Factory for PhysicsAreaContour, returned as object.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaContour))]
    private static object CreatePhysicsAreaContour() => new Unity.U2D.Physics.PhysicsAreaContour();
    
    
    /// <summary>
    /// Registers PhysicsAreaContour under ...__PhysicsAreaContour.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaContour))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaContour() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaContour).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaContour", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaContour), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaPath. It is distinct from PathGeometry and
    /// Assets.PhysicsPathGeometry, each of which has its own registration.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaPath))]
    private static object CreatePhysicsAreaPath() => new Unity.U2D.Physics.PhysicsAreaPath();
    
    
    /// <summary>
    /// Registers PhysicsAreaPath under ...__PhysicsAreaPath with CreatePhysicsAreaPath as factory.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaPath))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaPath() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaPath).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaPath", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaPath), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaPolygon, built with the parameterless constructor.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaPolygon))]
    private static object CreatePhysicsAreaPolygon() => new Unity.U2D.Physics.PhysicsAreaPolygon();
    
    
    /// <summary>
    /// Registers PhysicsAreaPolygon under ...__PhysicsAreaPolygon.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaPolygon))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaPolygon() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaPolygon).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaPolygon", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaPolygon), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaPrimitive. It returns a new instance on each call.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaPrimitive))]
    private static object CreatePhysicsAreaPrimitive() => new Unity.U2D.Physics.PhysicsAreaPrimitive();
    
    
    /// <summary>
    /// Registers PhysicsAreaPrimitive under ...__PhysicsAreaPrimitive.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaPrimitive))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaPrimitive() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaPrimitive).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaPrimitive", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaPrimitive), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaSegment, returned as object for the delegate*&lt;object&gt; pointer.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaSegment))]
    private static object CreatePhysicsAreaSegment() => new Unity.U2D.Physics.PhysicsAreaSegment();
    
    
    /// <summary>
    /// Registers PhysicsAreaSegment under ...__PhysicsAreaSegment.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaSegment))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaSegment() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaSegment).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaSegment", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaSegment), 0);
    
    /// <summary>
    /// Factory for PhysicsAreaSprite, the last PhysicsArea-prefixed type with a factory here.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaSprite))]
    private static object CreatePhysicsAreaSprite() => new Unity.U2D.Physics.PhysicsAreaSprite();
    
    
    /// <summary>
    /// Registers PhysicsAreaSprite under ...__PhysicsAreaSprite.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaSprite))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsAreaSprite() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsAreaSprite).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsAreaSprite", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsAreaSprite), 0);
    
    /// <summary>
    /// PhysicsCompoundTransform is registered with RegisterType, so the type manager knows its key
    /// ...__PhysicsCompoundTransform but gets no factory from this class.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsCompoundTransform))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsCompoundTransform() => UnityEngine.TypeManagerV2.RegisterType(typeof(Unity.U2D.Physics.PhysicsCompoundTransform).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsCompoundTransform", 0);
    
    /// <summary>
    /// Factory for JointThresholdUnityEvent, nested in PhysicsConstraint.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraint.JointThresholdUnityEvent))]
    private static object CreateJointThresholdUnityEvent() => new Unity.U2D.Physics.PhysicsConstraint.JointThresholdUnityEvent();
    
    
    /// <summary>
    /// Registers JointThresholdUnityEvent under ...__PhysicsConstraint__JointThresholdUnityEvent.
    /// PhysicsConstraint itself is not given a factory in this class.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraint.JointThresholdUnityEvent))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterJointThresholdUnityEvent() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraint.JointThresholdUnityEvent).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraint__JointThresholdUnityEvent", (System.IntPtr)(void*)(delegate*<object>)(&CreateJointThresholdUnityEvent), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintDistance, the runtime counterpart of the Assets definition type
    /// registered earlier. It is the first of seven runtime constraint factories.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintDistance))]
    private static object CreatePhysicsConstraintDistance() => new Unity.U2D.Physics.PhysicsConstraintDistance();
    
    
    /// <summary>
    /// Registers PhysicsConstraintDistance under ...__PhysicsConstraintDistance. This is distinct
    /// from ...__Assets__PhysicsConstraintDistanceDefinition.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintDistance))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintDistance() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintDistance).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintDistance", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintDistance), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintFixed, built with no arguments.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintFixed))]
    private static object CreatePhysicsConstraintFixed() => new Unity.U2D.Physics.PhysicsConstraintFixed();
    
    
    /// <summary>
    /// Registers PhysicsConstraintFixed under ...__PhysicsConstraintFixed.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintFixed))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintFixed() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintFixed).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintFixed", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintFixed), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintHinge. It returns a new instance each call.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintHinge))]
    private static object CreatePhysicsConstraintHinge() => new Unity.U2D.Physics.PhysicsConstraintHinge();
    
    
    /// <summary>
    /// Registers PhysicsConstraintHinge under ...__PhysicsConstraintHinge.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintHinge))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintHinge() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintHinge).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintHinge", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintHinge), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintIgnore, returned as object.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintIgnore))]
    private static object CreatePhysicsConstraintIgnore() => new Unity.U2D.Physics.PhysicsConstraintIgnore();
    
    
    /// <summary>
    /// Registers PhysicsConstraintIgnore under ...__PhysicsConstraintIgnore.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintIgnore))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintIgnore() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintIgnore).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintIgnore", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintIgnore), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintRelative, built with the parameterless constructor.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintRelative))]
    private static object CreatePhysicsConstraintRelative() => new Unity.U2D.Physics.PhysicsConstraintRelative();
    
    
    /// <summary>
    /// Registers PhysicsConstraintRelative under ...__PhysicsConstraintRelative.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintRelative))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintRelative() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintRelative).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintRelative", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintRelative), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintSlider.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintSlider))]
    private static object CreatePhysicsConstraintSlider() => new Unity.U2D.Physics.PhysicsConstraintSlider();
    
    
    /// <summary>
    /// Registers PhysicsConstraintSlider under ...__PhysicsConstraintSlider.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintSlider))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintSlider() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintSlider).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintSlider", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintSlider), 0);
    
    /// <summary>
    /// Factory for PhysicsConstraintWheel, the last of the seven runtime constraint types.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintWheel))]
    private static object CreatePhysicsConstraintWheel() => new Unity.U2D.Physics.PhysicsConstraintWheel();
    
    
    /// <summary>
    /// Registers PhysicsConstraintWheel under ...__PhysicsConstraintWheel.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsConstraintWheel))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsConstraintWheel() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsConstraintWheel).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsConstraintWheel", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsConstraintWheel), 0);
    
    /// <summary>
    /// Factory for PhysicsPose. Its nested BodyUpdateUnityEvent has its own pair just below.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsPose))]
    private static object CreatePhysicsPose() => new Unity.U2D.Physics.PhysicsPose();
    
    
    /// <summary>
    /// Registers PhysicsPose under ...__PhysicsPose.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsPose))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsPose() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsPose).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsPose", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsPose), 0);
    
    /// <summary>
    /// Factory for BodyUpdateUnityEvent, nested in PhysicsPose.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsPose.BodyUpdateUnityEvent))]
    private static object CreateBodyUpdateUnityEvent() => new Unity.U2D.Physics.PhysicsPose.BodyUpdateUnityEvent();
    
    
    /// <summary>
    /// Registers BodyUpdateUnityEvent under ...__PhysicsPose__BodyUpdateUnityEvent, using the
    /// double-underscore nesting separator.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsPose.BodyUpdateUnityEvent))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterBodyUpdateUnityEvent() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsPose.BodyUpdateUnityEvent).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsPose__BodyUpdateUnityEvent", (System.IntPtr)(void*)(delegate*<object>)(&CreateBodyUpdateUnityEvent), 0);
    
    /// <summary>
    /// Factory for PhysicsSimulation, the last type with a factory in this class.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsSimulation))]
    private static object CreatePhysicsSimulation() => new Unity.U2D.Physics.PhysicsSimulation();
    
    
    /// <summary>
    /// Registers PhysicsSimulation under ...__PhysicsSimulation. It is separate from the Assets
    /// PhysicsSimulationDefinition and PhysicsSimulationWorld keys.
    /// </summary>
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsSimulation))]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static unsafe void RegisterPhysicsSimulation() => UnityEngine.TypeManagerV2.RegisterFactory(typeof(Unity.U2D.Physics.PhysicsSimulation).TypeHandle, "Unity__U2D__Physics____Unity__U2D__Physics__PhysicsSimulation", (System.IntPtr)(void*)(delegate*<object>)(&CreatePhysicsSimulation), 0);
    
    /// <summary>
    /// Typed forward to SerializationFactoryHelpers.EnsureListBacking with ContourGeometry as the
    /// element type. slot is passed by ref, so the helper can place a different object in the
    /// caller's slot, and n is forwarded unchanged. The helper's result comes back as object.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.ContourGeometry))]
    private static object EnsureContourGeometryList(ref object slot, int n) => UnityEngine.Serialization.SerializationFactoryHelpers.EnsureListBacking<Unity.U2D.Physics.ContourGeometry>(ref slot, n);
    
    
    /// <summary>
    /// Same forward as EnsureContourGeometryList, but with PhysicsArea as the element type.
    /// PhysicsArea has no Create or Register pair of its own in this class.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsArea))]
    private static object EnsurePhysicsAreaList(ref object slot, int n) => UnityEngine.Serialization.SerializationFactoryHelpers.EnsureListBacking<Unity.U2D.Physics.PhysicsArea>(ref slot, n);
    
    
    /// <summary>
    /// List forward for CompositeLayer elements. CompositeLayer is registered through RegisterType
    /// without a factory, so this helper and that registration are the two places the type is
    /// named.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(Unity.U2D.Physics.PhysicsAreaComposite.CompositeLayer))]
    private static object EnsureCompositeLayerList(ref object slot, int n) => UnityEngine.Serialization.SerializationFactoryHelpers.EnsureListBacking<Unity.U2D.Physics.PhysicsAreaComposite.CompositeLayer>(ref slot, n);
    
    
    /// <summary>
    /// Uses EnsureArrayBacking rather than EnsureListBacking. Vector2 therefore has separate array
    /// and list helpers, and a caller must choose the one matching how its storage is declared.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Vector2))]
    private static object EnsureVector2Array(ref object slot, int n) => UnityEngine.Serialization.SerializationFactoryHelpers.EnsureArrayBacking<UnityEngine.Vector2>(ref slot, n);
    
    
    /// <summary>
    /// List variant for Vector2. It pairs with EnsureVector2Array above, and both forward slot and
    /// n unchanged.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Vector2))]
    private static object EnsureVector2List(ref object slot, int n) => UnityEngine.Serialization.SerializationFactoryHelpers.EnsureListBacking<UnityEngine.Vector2>(ref slot, n);
    
    /// <summary>
    /// Registration entry point. Every per-type call below runs inside one scope opened for this
    /// class's type handle, in the same order the Create/Register pairs are declared.
    /// </summary>
    [Unity.Scripting.RequiredByAssemblyAttribute]
    internal static void Register()
    {
        // BeginRegistration is keyed by this class's own type handle. Because it sits in a using
        // statement, the scope is disposed when the block ends, whether the calls finish or one of
        // them throws.
        using (var __registrationScope__ = UnityEngine.TypeManagerV2.BeginRegistration(typeof(Unity__U2D__Physics__SFR).TypeHandle))
        {
            // The first registration is the Assets PhysicsAreaDefinition. The calls that follow
            // keep declaration order, so moving a pair in the class and leaving it unmoved here
            // changes nothing, and the reverse changes only the call order.
            RegisterPhysicsAreaDefinition();
            RegisterPhysicsCapsuleGeometry();
            RegisterPhysicsChainSegmentGeometry();
            RegisterPhysicsCircleGeometry();
            RegisterPhysicsCompositeGeometry();
            RegisterPhysicsConstraintDistanceDefinition();
            RegisterPhysicsConstraintFixedDefinition();
            RegisterPhysicsConstraintHingeDefinition();
            RegisterPhysicsConstraintIgnoreDefinition();
            RegisterPhysicsConstraintRelativeDefinition();
            RegisterPhysicsConstraintSliderDefinition();
            RegisterPhysicsConstraintWheelDefinition();
            RegisterPhysicsContactFilter();
            RegisterPhysicsContourGroupGeometry();
            RegisterPhysicsPathGeometry();
            RegisterPhysicsPolygonGeometry();
            RegisterPhysicsPoseDefinition();
            RegisterPhysicsSegmentGeometry();
            RegisterPhysicsSimulationDefinition();
            RegisterPhysicsSimulationWorld();
            RegisterPhysicsSurfaceMaterial();
            // The first type outside the Assets namespace. From here on, the keys omit the
            // __Assets segment.
            RegisterContourGeometry();
            RegisterContourGroupGeometry();
            // Registers a type through RegisterType rather than RegisterFactory. It is mixed into
            // the same sequence as the factory registrations.
            RegisterPathGeometry();
            // Starts the PhysicsArea nested event types. LayerSettings, registered between them,
            // has no factory.
            RegisterContactBeginUnityEvent();
            RegisterContactEndUnityEvent();
            RegisterLayerSettings();
            RegisterTriggerBeginUnityEvent();
            RegisterTriggerEndUnityEvent();
            RegisterPhysicsAreaCapsule();
            RegisterPhysicsAreaCircle();
            RegisterPhysicsAreaComposite();
            RegisterCompositeGeometry();
            // CompositeLayer and CompositeSettings, registered on this line and the next, are both
            // added without factories.
            RegisterCompositeLayer();
            RegisterCompositeSettings();
            RegisterPhysicsAreaContour();
            RegisterPhysicsAreaPath();
            RegisterPhysicsAreaPolygon();
            RegisterPhysicsAreaPrimitive();
            RegisterPhysicsAreaSegment();
            RegisterPhysicsAreaSprite();
            RegisterPhysicsCompoundTransform();
            RegisterJointThresholdUnityEvent();
            RegisterPhysicsConstraintDistance();
            RegisterPhysicsConstraintFixed();
            RegisterPhysicsConstraintHinge();
            RegisterPhysicsConstraintIgnore();
            RegisterPhysicsConstraintRelative();
            RegisterPhysicsConstraintSlider();
            RegisterPhysicsConstraintWheel();
            RegisterPhysicsPose();
            RegisterBodyUpdateUnityEvent();
            // The last per-type registration. PhysicsSimulation completes the set before the
            // remaining calls.
            RegisterPhysicsSimulation();
            // FIcx7, FI9Hu, FLnvX and FLizC run last, in this order, while the registration scope
            // is still open.
            FIcx7();
            FI9Hu();
            FLnvX();
            // The final call inside the scope. The using block disposes the registration scope
            // right after it returns.
            FLizC();
        }
    }
    
    /// <summary>
    /// Another entry point that runs Register unchanged. Nothing in this class prevents a second
    /// call, and each call runs the whole registration sequence again.
    /// </summary>
    internal static void RegisterLifecycleMethod() => Register();
}
