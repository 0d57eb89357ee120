/*
 * Carries managed object state across a code reload. Before the reload the host registers the
 * source roots, the objects of the old code with their instance ids; after it, Transfer copies each
 * root's fields, by name, into the destination object at the same index.
 * A field whose value the new field type cannot hold keeps the value it has.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Unity.Private.Scripting.CodeReload
{
    internal sealed class ObjectTransferManager
    {
        const BindingFlags k_InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Null until the roots are registered; an empty slot holds null.
        /// </summary>
        public List<SourceTransferRoot> TransferRoots { get; private set; }

        public void SetTransferRoots(List<SourceTransferRoot> transferRoots)
        {
            TransferRoots = transferRoots;
        }

        public void Transfer(CodeReloadContext codeReloadContext, List<object> destinations)
        {
            for (var i = 0; i < TransferRoots.Count; i++)
            {
                var root = TransferRoots[i];
                var destination = destinations[i];
                if (root == null || destination == null)
                    continue;

                for (var type = destination.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(k_InstanceFields))
                    {
                        var sourceField = FindField(root.Instance.GetType(), field.Name);
                        if (sourceField == null)
                            continue;

                        var value = sourceField.GetValue(root.Instance);
                        if (value == null || field.FieldType.IsInstanceOfType(value))
                            field.SetValue(destination, value);
                    }
                }
            }
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, k_InstanceFields);
                if (field != null)
                    return field;
            }
            return null;
        }
    }

    /// <summary>
    /// An object of the old code and the instance id that native code knows it by.
    /// </summary>
    internal sealed class SourceTransferRoot
    {
        public SourceTransferRoot(ulong instanceId, object instance)
        {
            InstanceId = instanceId;
            Instance = instance;
        }

        public ulong InstanceId { get; }
        public object Instance { get; }
    }
}
