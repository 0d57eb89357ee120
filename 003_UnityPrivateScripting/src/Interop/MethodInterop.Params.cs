/*
 * The parameter list of a method for native code: the native side passes its vector and a
 * callback that sizes it and returns its storage, which is then filled with the declared
 * parameters' type handles in order.
 */
using Unity.Scripting.GeneratorApi;
using nint = System.IntPtr;

namespace Unity.Private.Scripting.Interop
{
    static unsafe partial class MethodInterop
    {
        public static void method_get_params(
            [NativeType("ScriptingCoreMethod*")] nint method,
            [NativeType("ScriptingCoreClass*")] nint klass,
            [NativeType("void*")] nint vectorPtr,
            delegate* unmanaged[Cdecl]<nint, int, nint*> initializeVectorFunc)
        {
            var methodInfo = method.MethodInfoFromHandleIntPtr(klass);
            var parameters = methodInfo.GetParameters();
            var storage = initializeVectorFunc(vectorPtr, parameters.Length);
            for (var i = 0; i < parameters.Length; i++)
            {
                storage[i] = parameters[i].ParameterType.TypeHandleIntPtr();
            }
        }
    }
}
