/*
 * Markers read by the interop code generator: NativeCallbacks names the type system, the native
 * module and the table that a class's `_native` entry points are registered under; NativeType
 * gives the native type that a parameter or return value stands for; ManagedWrapperOptions tells
 * the generator how to wrap a parameter on the managed side. They carry data only.
 */
using System;

namespace Unity.Scripting.GeneratorApi
{
    internal enum GeneratorTypeSystem
    {
        ScriptingCoreTypes,
    }

    internal enum ManagedWrapperOptions
    {
        /// <summary>
        /// The parameter is wrapped as the managed type named beside it.
        /// </summary>
        Custom,
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class NativeCallbacksAttribute : Attribute
    {
        public NativeCallbacksAttribute(GeneratorTypeSystem typeSystem, string module, string table)
        {
            TypeSystem = typeSystem;
            Module = module;
            Table = table;
        }

        public GeneratorTypeSystem TypeSystem { get; }
        public string Module { get; }
        public string Table { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    internal sealed class NativeTypeAttribute : Attribute
    {
        public NativeTypeAttribute(string nativeType)
        {
            NativeType = nativeType;
        }

        public string NativeType { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ManagedWrapperOptionsAttribute : Attribute
    {
        public ManagedWrapperOptionsAttribute(ManagedWrapperOptions options, string managedType)
        {
            Options = options;
            ManagedType = managedType;
        }

        public ManagedWrapperOptions Options { get; }
        public string ManagedType { get; }
    }
}
