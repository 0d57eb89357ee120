// Stand-in for the engine's code-generation and lifecycle attributes: markers that the host's
// tooling reads; here they carry nothing and change nothing.
using System;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class StubBodyIfTypeNotUsedAttribute : Attribute
{
    public StubBodyIfTypeNotUsedAttribute(Type type) { }
}

namespace Unity.Scripting
{
    [AttributeUsage(AttributeTargets.All)] public sealed class RequiredByAssemblyAttribute : Attribute { }
}

namespace Unity.Scripting.LifecycleManagement
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)] public sealed class NoAutoStaticsCleanupAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public sealed class AutoStaticsCleanupAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class OnCodeUnloadingAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class OnEnteringPlayModeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class OnExitingPlayModeAttribute : Attribute { }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)] public sealed class PreserveAttribute : Attribute { }
}
