/*
 * Answers a native host's reflection questions about methods. Most public methods take a method
 * handle paired with a class handle, resolve the pair to a reflection method through
 * MethodInfoFromHandleIntPtr, and query it. The answer goes back as a type handle, an object in
 * native representation, a bool, a count, or a string written into a caller-supplied buffer.
 * method_get_object and method_get_from_reflection convert in both directions between that
 * (method, class) pair and a reflection object. The private `_native` methods are cdecl entry
 * points for native code; each forwards to its public counterpart, logs any exception that escapes
 * as fatal, and rethrows it.
 */
using Unity.Scripting.GeneratorApi;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Unity.Scripting;
using NativeSupport = Unity.Scripting.LowLevel;
using System.Reflection;
using System;
using static Unity.Private.Scripting.KnownCoreTypeIndices;
using static Unity.Private.Scripting.KnownCoreMethodIndices;
using nint = System.IntPtr;
using UInt128 = System.UInt128;
namespace Unity.Private.Scripting.Interop
{
    [NativeCallbacks(GeneratorTypeSystem.ScriptingCoreTypes, "coreclr", "EmbeddingInterop")]
    static unsafe partial class MethodInterop
    {
        /// <summary>
        /// Returns just one matching attribute in native representation, the first element of the
        /// array, or zero when none is applied. The overload of Attribute.GetCustomAttributes used
        /// here also searches the attributes inherited from overridden methods.
        /// </summary>
        [return:NativeType("ScriptingCoreObject*")]
        static public nint method_get_attribute([NativeType("ScriptingCoreMethod*")] nint method,[NativeType("ScriptingCoreClass*")] nint klass,[NativeType("ScriptingCoreClass*")] nint attr_class)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            var attrType = attr_class.TypeFromHandleIntPtr();
            var attributes = Attribute.GetCustomAttributes(methodInfo, attrType);
            return attributes.Length > 0 ? attributes[0].ToNativeRepresentation() : nint.Zero;
        }
        
        /// <summary>
        /// Unlike method_get_attribute, failures while reading attributes are reported through
        /// out_exception_handle with a zero return instead of propagating. Resolving the handle
        /// happens before the try, so a bad handle still throws out to the native wrapper.
        /// </summary>
        [return:NativeType("ScriptingCoreArray*")]
        static public nint method_get_attributes([NativeType("ScriptingCoreMethod*")] nint method,[NativeType("ScriptingCoreClass*")] nint klass, [NativeType("ScriptingCoreException**")] nint* out_exception_handle)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            try
            {
                return Attribute.GetCustomAttributes(methodInfo).ToNativeRepresentation();
            }
            catch(Exception e)
            {
                *out_exception_handle = e.ToNativeRepresentation();
                return nint.Zero;
            }
        }

        /// <summary>
        /// Answers presence only, so no attribute instance is constructed, which differs from
        /// method_get_attribute.
        /// </summary>
        public static bool method_has_attribute(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass,
            [NativeType("ScriptingCoreClass*")] nint attr_class)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            var attrType = attr_class.TypeFromHandleIntPtr();
            return methodInfo.IsDefined(attrType);
        }

        /// <summary>
        /// True only for an open generic method definition such as `T Get&lt;T&gt;()`; a
        /// constructed `Get&lt;int&gt;` and any non-generic method give false.
        /// </summary>
        public static bool method_is_generic_specific(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            return methodInfo.IsGenericMethodDefinition;
        }

        /// <summary>
        /// True when the method itself is a constructed generic method, or when klass is a closed
        /// generic type. For example, List&lt;int&gt;.Add gives true although Add has no type
        /// parameters of its own, List&lt;T&gt;.Add on the open definition gives false, and
        /// Foo&lt;int&gt; on a non-generic class gives true.
        /// </summary>
        public static bool method_is_inflated_specific(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass)
        {
            // The class handle is resolved separately here because the method's own generic state
            // says nothing about its declaring type's instantiation.
            var type = klass.TypeFromHandleIntPtr();
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            var isClosedGenericType = !type.IsGenericTypeDefinition && type.IsGenericType;
            return methodInfo.IsConstructedGenericMethod || isClosedGenericType;
        }

        /// <summary>
        /// The bool is turned into a one-byte 1 or 0 by method_is_instance_native to match the
        /// gboolean return.
        /// </summary>
        [return: NativeType("gboolean")]
        public static bool method_is_instance(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint declaringType)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(declaringType);
            return !methodInfo.IsStatic;
        }

        [return: NativeType("ScriptingCoreObject*")]
        public static nint method_get_object(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass)
        {
            // A zero method handle short-circuits to zero before any resolution; the other methods
            // here do not check for zero.
            if (method == nint.Zero)
            {
                return nint.Zero;
            }

            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            return methodInfo.ToNativeRepresentation();
        }

        /// <summary>
        /// The reverse of method_get_object: takes a reflection object and writes the declaring
        /// type's handle through klass, which must point to a writable pointer-sized slot. The
        /// returned method handle and the written class handle form the (method, klass) pair the
        /// other methods expect. The direct cast requires a MethodInfo, so a constructor object
        /// throws InvalidCastException.
        /// </summary>
        [return: NativeType("ScriptingCoreMethod*")]
        public static nint method_get_from_reflection(
            [NativeType("ScriptingCoreObject*")]
            [ManagedWrapperOptions(ManagedWrapperOptions.Custom, "System.Reflection.MethodInfo")] nint methodInfo,
            [NativeType("ScriptingCoreClass**")] nint klass)
        {
            var methodInfoObj = (MethodInfo)methodInfo.ToManagedRepresentation();
            *(nint*)klass = methodInfoObj.DeclaringType.TypeHandleIntPtr();
            return methodInfoObj.MethodHandle.MethodHandleIntPtr();
        }

        [return: NativeType("ScriptingCoreClass*")]
        public static nint method_get_return_type(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            // The cast to MethodInfo means a constructor handle throws here instead of returning a
            // type.
            var returnType = ((MethodInfo)methodInfo).ReturnType;
            return returnType.TypeHandleIntPtr();
        }

        /// <summary>
        /// n is zero-based over declared parameters and excludes the implicit `this`. For `void
        /// M(int a, string b)`, n = 1 gives the handle for string, while n = 2 or n = -1 gives zero
        /// instead of throwing.
        /// </summary>
        [return: NativeType("ScriptingCoreClass*")]
        public static nint method_get_nth_argument_type(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass,
            int n)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            var parameters = methodInfo.GetParameters();
            if (n >= 0 && n < parameters.Length)
            {
                return parameters[n].ParameterType.TypeHandleIntPtr();
            }
            else
            {
                return nint.Zero;
            }
        }

        /// <summary>
        /// Counts declared parameters only, so an instance method `M(int x)` gives 1.
        /// </summary>
        public static int method_get_param_count([NativeType("ScriptingCoreMethod*")] nint method,[NativeType("ScriptingCoreClass*")] nint klass)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            return methodInfo.GetParameters()?.Length ?? 0;
        }

        /// <summary>
        /// Compares return type, static versus instance, generic versus not, generic arity, and
        /// each parameter type in order; method names, declaring types and parameter names are
        /// ignored. For example, instance `void A(int)` and `void B(int)` compare equal. Types are
        /// compared with `!=` on Type objects, so `ref int` (int&amp;) differs from `int`. Each
        /// generic method's own type parameters are distinct Type objects, so two generic methods
        /// whose return or parameter types use them compare unequal.
        /// </summary>
        public static bool method_signature_is_equal(
            [NativeType("ScriptingCoreMethod*")] nint method1,
            [NativeType("ScriptingCoreClass*")] nint klass1,
            [NativeType("ScriptingCoreMethod*")] nint method2,
            [NativeType("ScriptingCoreClass*")] nint klass2)
        {
            // Both casts require MethodInfo, so a constructor handle on either side throws rather
            // than returning false.
            var method1Info = (MethodInfo)method1.MethodInfoFromHandleIntPtr(klass1);
            var method2Info = (MethodInfo)method2.MethodInfoFromHandleIntPtr(klass2);

            if (method1Info.ReturnType != method2Info.ReturnType)
            {
                return false;
            }

            if (method1Info.IsStatic != method2Info.IsStatic)
            {
                return false;
            }

            if (method1Info.IsGenericMethod != method2Info.IsGenericMethod)
            {
                return false;
            }

            if (method1Info.IsGenericMethod &&
                method1Info.GetGenericArguments().Length != method2Info.GetGenericArguments().Length)
            {
                return false;
            }

            var params1 = method1Info.GetParameters();
            var params2 = method2Info.GetParameters();

            // The length check must come before the loop so that indexing params2 with params1's
            // indices stays in range.
            if (params1.Length != params2.Length)
            {
                return false;
            }

            for (int i = 0; i < params1.Length; i++)
            {
                if (params1[i].ParameterType != params2[i].ParameterType)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes only the simple name, without the declaring type or signature, into the native
        /// string that dstAsCoreStringPtr points to; nothing is returned.
        /// </summary>
        public static void method_get_name(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")]  nint klass,
            [NativeType("CoreStringPtr")] nint dstAsCoreStringPtr)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            NativeSupport.AssignStringToCoreStringAsPtr(methodInfo.Name, dstAsCoreStringPtr);
        }

        public static void method_full_name(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")]  nint declaringType,
            [NativeType("CoreStringPtr")] nint dstAsCoreStringPtr)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(declaringType);
            // The exact text comes from ReflectionFormatting.FormatMethod; this method only
            // resolves the handle and copies the result out.
            var result = ReflectionFormatting.FormatMethod(methodInfo);
            NativeSupport.AssignStringToCoreStringAsPtr(result, dstAsCoreStringPtr);
        }

        /// <summary>
        /// Native code calls this through a cdecl function pointer. An exception escaping an
        /// UnmanagedCallersOnly method ends the process, so it is logged as fatal first and then
        /// rethrown. Every `_native` method below follows the same pattern.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void method_full_name_native(
            nint method,
            nint declaringType,
            nint dstAsCoreStringPtr)
        {
            try
            {
                method_full_name(method, declaringType, dstAsCoreStringPtr);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint method_get_attribute_native(
           nint method,
           nint klass,
           nint attr_class)
        {
            try
            {
                return method_get_attribute(method, klass, attr_class);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        /// <summary>
        /// method_get_attributes already turns attribute-reading failures into
        /// out_exception_handle, so this catch sees only failures outside that try, such as
        /// resolving the handle.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static unsafe nint method_get_attributes_native(
          nint method,
          nint klass,
          nint* out_exception_handle)
        {
            try
            {
                return method_get_attributes(method, klass, out_exception_handle);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static byte method_has_attribute_native(
            nint method,
            nint klass,
            nint attr_class)
        {
            try
            {
                // bool is converted explicitly to 1 or 0 so that native code receives a single
                // byte with a fixed value.
                return method_has_attribute(method, klass, attr_class) ? (byte)1 : (byte)0;
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static byte method_is_generic_specific_native(
            nint method,
            nint klass)
        {
            try
            {
                return method_is_generic_specific(method, klass) ? (byte)1 : (byte)0;
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static byte method_is_inflated_specific_native(
            nint method,
            nint klass)
        {
            try
            {
                return method_is_inflated_specific(method, klass) ? (byte)1 : (byte)0;
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static byte method_is_instance_native(
            nint method,
            nint declaringType)
        {
            try
            {
                return method_is_instance(method, declaringType) ? (byte)1 : (byte)0;
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint method_get_object_native(
            nint method,
            nint klass)
        {
            try
            {
                return method_get_object(method, klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint method_get_from_reflection_native(
            nint methodInfo,
            nint klass)
        {
            try
            {
                return method_get_from_reflection(methodInfo, klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint method_get_return_type_native(
            nint method,
            nint klass)
        {
            try
            {
                return method_get_return_type(method, klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        /// <summary>
        /// n is passed through unchanged; an out-of-range index returns zero from the callee and
        /// never reaches this catch.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint method_get_nth_argument_type_native(
            nint method,
            nint klass,
            int n)
        {
            try
            {
                return method_get_nth_argument_type(method, klass, n);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static int method_get_param_count_native(
            nint method,
            nint klass)
        {
            try
            {
                return method_get_param_count(method, klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        /// <summary>
        /// The vector pointer and the native allocation callback, which takes the vector pointer
        /// and an int and returns a pointer, are forwarded unchanged to method_get_params.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static unsafe void method_get_params_native(
            nint method,
            nint klass,
            nint vectorPtr,
            delegate* unmanaged[Cdecl]<nint, int, nint*> initializeVectorFunc)
        {
            try
            {
                method_get_params(method, klass, vectorPtr, initializeVectorFunc);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static byte method_signature_is_equal_native(
            nint method1,
            nint klass1,
            nint method2,
            nint klass2)
        {
            try
            {
                return method_signature_is_equal(method1, klass1, method2, klass2) ? (byte)1 : (byte)0;
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void method_get_name_native(
          nint method,
          nint klass,
          nint dstAsCoreStringPtr)
        {
            try
            {
                method_get_name(method, klass, dstAsCoreStringPtr);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }
    }
}
