/*
 * The conversions that the interop entry points make at the native boundary. A class crosses as
 * its runtime type handle and a method as its runtime method handle, both as IntPtr. An object
 * crosses in native representation: a normal GCHandle as IntPtr, which keeps the object alive
 * until the native side frees it; null crosses as zero both ways.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Unity.Private.Scripting
{
    internal static class InteropHandles
    {
        /// <summary>
        /// A zero class handle resolves the method on its own, which for a method of a generic
        /// type gives the member of the open definition.
        /// </summary>
        public static MethodBase MethodInfoFromHandleIntPtr(this IntPtr method, IntPtr klass)
        {
            var methodHandle = RuntimeMethodHandle.FromIntPtr(method);
            return klass == IntPtr.Zero
                ? MethodBase.GetMethodFromHandle(methodHandle)
                : MethodBase.GetMethodFromHandle(methodHandle, RuntimeTypeHandle.FromIntPtr(klass));
        }

        public static Type TypeFromHandleIntPtr(this IntPtr klass) => Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(klass));

        public static IntPtr TypeHandleIntPtr(this Type type) => type.TypeHandle.Value;

        /// <summary>
        /// The handle of the object's runtime type.
        /// </summary>
        public static IntPtr TypeHandleIntPtr(this object obj) => obj.GetType().TypeHandle.Value;

        public static IntPtr MethodHandleIntPtr(this RuntimeMethodHandle method) => method.Value;

        public static IntPtr ToNativeRepresentation(this object obj) => obj == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(obj));

        public static object ToManagedRepresentation(this IntPtr obj) => obj == IntPtr.Zero ? null : GCHandle.FromIntPtr(obj).Target;
    }

    internal static class ReflectionFormatting
    {
        /// <summary>
        /// The declaring type's full name, the method name with its generic arguments, and the
        /// parameter types: `Namespace.Type:Name&lt;T&gt; (System.Int32,System.String)`.
        /// </summary>
        public static string FormatMethod(MethodBase method)
        {
            var name = method.Name;
            if (method.IsGenericMethod)
                name += "<" + string.Join(",", method.GetGenericArguments().Select(FormatType)) + ">";
            var parameters = string.Join(",", method.GetParameters().Select(p => FormatType(p.ParameterType)));
            return $"{FormatType(method.DeclaringType)}:{name} ({parameters})";
        }

        static string FormatType(Type type) => type == null ? "" : type.FullName ?? type.Name;
    }

    /// <summary>
    /// Indices of the core types that native code looks up by position; the entry points here
    /// name none of them yet.
    /// </summary>
    internal static class KnownCoreTypeIndices
    {
    }

    /// <summary>
    /// Indices of the core methods that native code looks up by position; the entry points here
    /// name none of them yet.
    /// </summary>
    internal static class KnownCoreMethodIndices
    {
    }
}
