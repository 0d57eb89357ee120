/*
 * Lets native code drive the transfer of managed object state across a code reload. The host
 * creates an ObjectTransferManager and holds it through a GCHandle, registers the source roots
 * before the reload, calls transfer with the reload context afterwards, and finally destroys the
 * handle. transfer depends on register_transfer_roots having run with the same root count, and
 * copies each source root into the destination root at the same index. Every
 * entry point validates its handles and throws on bad input; the cdecl wrappers log that as fatal
 * and rethrow.
 */
using Unity.Scripting.GeneratorApi;
using System.Runtime.InteropServices;
using Unity.Scripting;
using NativeSupport = Unity.Scripting.LowLevel;
using System;
using static Unity.Private.Scripting.KnownCoreTypeIndices;
using nint = System.IntPtr;
using UInt128 = System.UInt128;
using Unity.Private.Scripting.CodeReload;
using Unity.Private.Scripting.ObjectTransfer;
using System.Collections.Generic;

namespace Unity.Private.Scripting.Interop
{
    [NativeCallbacks(GeneratorTypeSystem.ScriptingCoreTypes, "objecttransfer", "EmbeddingInterop")]
    static unsafe class ObjectTransferInterop
    {
        /// <summary>
        /// The normal GCHandle keeps the manager alive until destroy_codereload_object_transfer
        /// frees it; native code holds only the IntPtr form.
        /// </summary>
        public static nint create_codereload_object_transfer() => GCHandle.ToIntPtr(GCHandle.Alloc(new ObjectTransferManager()));
        /// <summary>
        /// Checks the handle in order (nonzero, allocated, non-null target, target is
        /// ObjectTransferManager) before freeing it, so a handle to some other object is rejected
        /// rather than freed.
        /// </summary>
        public static void destroy_codereload_object_transfer(nint objectTransferGCHandle)
        {
            if (objectTransferGCHandle == nint.Zero) throw new ArgumentNullException(nameof(objectTransferGCHandle), $"GCHandle IntPtr is zero, expected a valid GCHandle to a {nameof(ObjectTransferManager)}");
            var handle = GCHandle.FromIntPtr(objectTransferGCHandle);
            if (!handle.IsAllocated) throw new ArgumentException($"GCHandle IntPtr is invalid, expected a valid GCHandle to a {nameof(ObjectTransferManager)}", nameof(objectTransferGCHandle));
            if (handle.Target == null) throw new ArgumentException($"GCHandle Target value is null", nameof(objectTransferGCHandle));
            if (handle.Target is not ObjectTransferManager) throw new ArgumentException($"GCHandle Target object is {handle.Target.GetType().FullName} and must be {nameof(ObjectTransferManager)}", nameof(objectTransferGCHandle));

            handle.Free();
        }

        /// <summary>
        /// Reads objectTransferRootsLength consecutive ObjectTransferRoot structs from native
        /// memory. A zero handle or a handle whose target is null adds a null placeholder, so list
        /// positions stay aligned with native indices and Count always equals the length. For
        /// example, with three roots whose middle handle is zero, the list becomes [root0, null,
        /// root2] with Count 3, which transfer later checks.
        /// </summary>
        public static void register_transfer_roots(nint objectTransferGcHandle, nint objectTransferRoots, int objectTransferRootsLength)
        {
            var objectTransferManager = GetInstanceFromIntPtr<ObjectTransferManager>(nameof(objectTransferGcHandle), objectTransferGcHandle);
            var transferRoots = new List<SourceTransferRoot>(objectTransferRootsLength);
            for (int i = 0; i < objectTransferRootsLength; i++)
            {
                // Typed pointer arithmetic steps by the struct size, so the native array must use
                // the same sequential layout as ObjectTransferRoot.
                var transferRoot = (ObjectTransferRoot*)objectTransferRoots + i;
                if (transferRoot->InstanceGcHandle == nint.Zero)
                {
                    transferRoots.Add(null);
                    continue;
                }

                // The handle is only read here, never freed.
                var handle = GCHandle.FromIntPtr(transferRoot->InstanceGcHandle);
                if (handle.Target == null)
                {
                    transferRoots.Add(null);
                    continue;
                }
                transferRoots.Add(new SourceTransferRoot(transferRoot->InstanceId, handle.Target));
            }
            // The list is handed to the manager, where transfer later reads it back through
            // TransferRoots.
            objectTransferManager.SetTransferRoots(transferRoots);
        }

        public static unsafe void transfer(nint objectTransferGcHandle, nint managedCodeReloadContextHandle, nint destObjectTransferRoots, int destObjectTransferRootsLength)
        {
            var objectTransferManager = GetInstanceFromIntPtr<ObjectTransferManager>(nameof(objectTransferGcHandle), objectTransferGcHandle);
            // transfer must follow register_transfer_roots; a manager with no roots yet fails
            // here.
            if (objectTransferManager.TransferRoots == null) throw new InvalidOperationException("transfer called before register_transfer_roots has been assigned transfer roots");
            // The destination count must equal the registered count, placeholders included. For
            // example, 3 registered and 2 passed throws ArgumentOutOfRangeException.
            if (objectTransferManager.TransferRoots.Count != destObjectTransferRootsLength) throw new ArgumentOutOfRangeException(nameof(destObjectTransferRootsLength), "Length of object destObjectTransferRoots is different from the length at assignment in register_transfer_roots");

            // The reload context is resolved only after the manager checks pass, then handed to
            // the manager with the destination roots, which performs the transfer.
            var codeReloadContext = GetInstanceFromIntPtr<CodeReloadContext>(nameof(managedCodeReloadContextHandle), managedCodeReloadContextHandle);
            // The destination slots are read as register_transfer_roots reads the sources, an
            // empty slot giving a null placeholder, so destination i receives source root i.
            var destinationRoots = new List<object>(destObjectTransferRootsLength);
            for (int i = 0; i < destObjectTransferRootsLength; i++)
            {
                var destinationRoot = (ObjectTransferRoot*)destObjectTransferRoots + i;
                destinationRoots.Add(destinationRoot->InstanceGcHandle == nint.Zero ? null : GCHandle.FromIntPtr(destinationRoot->InstanceGcHandle).Target);
            }
            objectTransferManager.Transfer(codeReloadContext, destinationRoots);
        }

        /// <summary>
        /// Resolves a GCHandle IntPtr to an instance of T, throwing on a zero pointer, a null
        /// target or a target of another type; unlike destroy_codereload_object_transfer it does
        /// not check IsAllocated.
        /// </summary>
        private static T GetInstanceFromIntPtr<T>(string argumentName, nint gcHandleIntPtr)
        {
            if (gcHandleIntPtr == nint.Zero) throw new ArgumentNullException(argumentName, $"GcHandle IntPtr is zero, expected a valid GcHandle to a {typeof(T).Name}");

            var handle = GCHandle.FromIntPtr(gcHandleIntPtr);
            if (handle.Target == null) throw new ArgumentNullException(argumentName, $"GcHandle Target is null, expected instance of {typeof(T).Name}");
            if (handle.Target is not T instance) throw new ArgumentException($"GcHandle IntPtr was not a valid GcHandle to an {typeof(T).Name} instead was {handle.Target.GetType().FullName}", argumentName);

            return instance;
        }

        /// <summary>
        /// Each wrapper below gives native code a cdecl entry point; an exception is logged as
        /// fatal and then rethrown.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static nint create_codereload_object_transfer_native()
        {
            try
            {
                return create_codereload_object_transfer();
            }
            catch (Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void destroy_codereload_object_transfer_native(nint objectTransferGCHandle)
        {
            try
            {
                destroy_codereload_object_transfer(objectTransferGCHandle);
            }
            catch (Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void register_transfer_roots_native(nint objectTransferGcHandle, nint objectTransferRoots, int objectTransferRootsLength)
        {
            try
            {
                register_transfer_roots(objectTransferGcHandle, objectTransferRoots, objectTransferRootsLength);
            }
            catch (Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new Type[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void transfer_native(nint objectTransferGcHandle, nint managedCodeReloadContextHandle, nint destObjectTransferRoots, int destObjectTransferRootsLength)
        {
            try
            {
                transfer(objectTransferGcHandle, managedCodeReloadContextHandle, destObjectTransferRoots, destObjectTransferRootsLength);
            }
            catch (Exception e)
            {
                NativeSupport.Logging.LogExceptionFatal(e);
                throw;
            }
        }

        /// <summary>
        /// Sequential layout so that a pointer to native memory can be read directly as an array of
        /// these structs in register_transfer_roots.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ObjectTransferRoot
        {
            public ulong InstanceId;
            /// <summary>
            /// A zero value, or a handle whose target is null, marks the slot as empty and yields a
            /// null placeholder.
            /// </summary>
            public nint InstanceGcHandle;
        }
    }
}
