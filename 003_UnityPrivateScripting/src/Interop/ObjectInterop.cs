/*
 * Creates objects of host-chosen types without running constructors, tests instance-of, reports an
 * object's runtime class, and finds the method an object's runtime type actually runs for a given
 * virtual or interface method. Objects cross the boundary in native representation, or, from
 * object_new_handle, as a GCHandle that the caller then owns. Allocation exceptions that mean the
 * type cannot be instantiated are logged and become a zero result; any other exception reaches the
 * cdecl `_native` wrappers, which log it as fatal and rethrow.
 */
using Unity.Scripting.GeneratorApi;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Unity.Scripting;
using NativeSupport = Unity.Scripting.LowLevel;
using System.Reflection;
using System;
using static Unity.Private.Scripting.KnownCoreTypeIndices;
using nint = System.IntPtr;
using UInt128 = System.UInt128;
namespace Unity.Private.Scripting.Interop
{
    [NativeCallbacks(GeneratorTypeSystem.ScriptingCoreTypes, "coreclr", "EmbeddingInterop")]
    static unsafe class ObjectInterop
    {
        /// <summary>
        /// Returns an instance whose constructors and field initializers have not run, so the
        /// caller must initialize it. An abstract type gives zero. For example, an interface or a
        /// static class, both of which report IsAbstract, gives zero.
        /// </summary>
        [UnconditionalSuppressMessage("ILLinker", "IL2072", Justification = "We accept we can't track this")]
        [return: NativeType("ScriptingCoreObject*")]
        static public nint object_new([NativeType("ScriptingCoreClass*")] nint klass)
        {
            try
            {
                var obj = AllocateUninitialized(klass.TypeFromHandleIntPtr());
                return obj != null ? obj.ToNativeRepresentation() : nint.Zero;
            }
            catch (Exception e) when (IsUninstantiableType(e))
            {
                // Logged as an ordinary exception, not a fatal one, because an uninstantiable type
                // is an expected outcome with a zero result.
                NativeSupport.Logging.LogException(e);
            }

            return nint.Zero;
        }

        /// <summary>
        /// Same allocation as object_new, but returns a normal GCHandle that keeps the object alive
        /// until the caller frees it.
        /// </summary>
        [UnconditionalSuppressMessage("ILLinker", "IL2072", Justification = "We accept we can't track this")]
        static public nint object_new_handle([NativeType("ScriptingCoreClass*")] nint klass)
        {
            try
            {
                var obj = AllocateUninitialized(klass.TypeFromHandleIntPtr());
                return obj != null ? (nint)GCHandle.Alloc(obj) : nint.Zero;
            }
            catch (Exception e) when (IsUninstantiableType(e))
            {
                NativeSupport.Logging.LogException(e);
            }

            return nint.Zero;
        }

        /// <summary>
        /// Used as a catch filter, so only these exception types are swallowed; anything else, such
        /// as OutOfMemoryException, propagates to the native wrapper.
        /// </summary>
        static bool IsUninstantiableType(Exception e)
        {
            return e is TypeInitializationException or TypeLoadException or ArgumentException or MemberAccessException or NotSupportedException;
        }
        /// <summary>
        /// Returns null for abstract types, returns the shared empty string instead of an
        /// uninitialized string, and otherwise allocates zeroed memory with no constructor run.
        /// </summary>
        [UnconditionalSuppressMessage("ILLinker", "IL2067", Justification = "We accept we can't track this")]
        [UnconditionalSuppressMessage("ILLinker", "IL2072", Justification = "We accept we can't track this")]
        static object AllocateUninitialized(Type type)
        {
            if (type.IsAbstract)
                return null;
            if (type == typeof(string))
                return string.Empty;
            return RuntimeHelpers.GetUninitializedObject(type);
        }
        /// <summary>
        /// Tests the object's runtime type, not a declared type, and on success returns the very
        /// same pointer it was given. For example, a string object with klass object returns obj,
        /// and with klass int returns zero.
        /// </summary>
        [return: NativeType("ScriptingCoreObject*")]
        static public nint object_isinst([NativeType("ScriptingCoreObject*")] nint obj, [NativeType("ScriptingCoreClass*")] nint klass)
        {
            var managedObj = obj.ToManagedRepresentation();
            if (!managedObj.GetType().IsAssignableTo(klass.TypeFromHandleIntPtr()))
                return nint.Zero;
            return obj;
        }

        /// <summary>
        /// Gives the handle of the object's runtime type, so an object declared as a base class
        /// reports its derived class.
        /// </summary>
        [return: NativeType("ScriptingCoreClass*")]
        static public nint object_get_class([NativeType("ScriptingCoreObject*")] nint obj)
        {
            var managedObj = obj.ToManagedRepresentation();
            return managedObj.TypeHandleIntPtr();
        }

        /// <summary>
        /// Finds the implementation that obj's runtime type uses for method. If the method is
        /// returned unchanged (same declaring type, final, or non-virtual), outDeclaringType is not
        /// written and the caller's klass still applies. Otherwise the found override's declaring
        /// type is written there. If no implementation is found, the result is zero; the slot is
        /// cleared too, except when the type does not implement the interface.
        /// </summary>
        [UnconditionalSuppressMessage("ILLinker", "IL2072", Justification = "This method is called by native code.  It's accepted that we can't track this properly")]
        [UnconditionalSuppressMessage("ILLinker", "IL2075", Justification = "This method is called by native code.  It's accepted that we can't track this properly")]
        [return: NativeType("ScriptingCoreMethod*")]
        static public nint object_get_virtual_method(
            [NativeType("ScriptingCoreObject*")] nint obj,
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass,
            [NativeType("ScriptingCoreClass**")] nint outDeclaringType)
        {
            var ownerObject = obj.ToManagedRepresentation();
            var methodInfoObj = method.MethodInfoFromHandleIntPtr(klass);
            if (methodInfoObj == null)
                throw new ArgumentException("Invalid method handle");
            var methodInfo = (MethodInfo)methodInfoObj;
            var ownerType = ownerObject.GetType();
            // The runtime type declares the method itself, so there is nothing more derived to
            // look for.
            if (ownerType == methodInfo.DeclaringType)
                return method;
            // A final or non-virtual method cannot be overridden, so the requested handle is
            // already the one that runs.
            if (methodInfo.IsFinal || !methodInfo.IsVirtual)
                return method;
            if (!methodInfo.DeclaringType.IsInterface)
            {
                var bindingFlags = BindingFlags.Instance;//reject static, we'll never hit
                // Only instance methods with the same public or non-public visibility as the
                // requested method are scanned.
                bindingFlags |= methodInfo.IsPublic ? BindingFlags.Public : BindingFlags.NonPublic;
                foreach (var ownerMethodInfo in ownerType.GetMethods(bindingFlags))
                {
                    // GetBaseDefinition returns the first declaration in the override chain. For
                    // example, with A.M virtual, B.M overriding it, C.M overriding again, and B.M
                    // requested on a C object: C.M's base definition is A.M, which is not B.M but
                    // equals B.M.GetBaseDefinition(), so C.M matches.
                    var ownerBaseDefinition = ownerMethodInfo.GetBaseDefinition();
                    if (ownerBaseDefinition != methodInfo && ownerBaseDefinition != methodInfo.GetBaseDefinition())
                        continue;
                    *(nint*)outDeclaringType = ownerMethodInfo.DeclaringType.TypeHandleIntPtr();
                    return ownerMethodInfo.MethodHandle.MethodHandleIntPtr();
                }
            }
            else //interfaces
            {
                InterfaceMapping interfaceMapping;

                try
                {
                    // GetInterfaceMap throws ArgumentException when the runtime type does not
                    // implement the interface; that case returns zero and leaves outDeclaringType
                    // unwritten.
                    interfaceMapping = ownerType.GetInterfaceMap(methodInfo.DeclaringType);
                }
                catch (ArgumentException)
                {
                    return nint.Zero;
                }

                // InterfaceMethods and TargetMethods are parallel arrays, so the implementation of
                // InterfaceMethods[j] is TargetMethods[j].
                for (int j = 0; j != interfaceMapping.InterfaceMethods.Length; j++)
                {
                    if (interfaceMapping.InterfaceMethods[j] == methodInfo)
                    {
                        var implementingMethod = interfaceMapping.TargetMethods[j];
                        *(nint*)outDeclaringType = implementingMethod.DeclaringType.TypeHandleIntPtr();
                        return implementingMethod.MethodHandle.MethodHandleIntPtr();
                    }
                }
            }
            *(nint*)outDeclaringType = nint.Zero;
            // Nothing overrides or implements the method, so both the return value and the out
            // slot are zero.
            return nint.Zero;
        }


        /// <summary>
        /// Same cdecl pattern as the other wrappers: an exception is logged as fatal and then
        /// rethrown, because it cannot return to native code normally.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint object_get_class_native(nint obj)
        {
            try
            {
                return object_get_class(obj);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint object_get_virtual_method_native(
            nint obj,
            nint method,
            nint klass,
            nint outDeclaringType)
        {
            try
            {
                return object_get_virtual_method(obj, method, klass, outDeclaringType);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint object_isinst_native(
            nint obj,
            nint klass)
        {
            try
            {
                return object_isinst(obj, klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint object_new_native(nint klass)
        {
            try
            {
                return object_new(klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint object_new_handle_native(nint klass)
        {
            try
            {
                return object_new_handle(klass);
            }
            catch(Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }
    }
}
