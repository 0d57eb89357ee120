/*
 * One code reload as the host sees it: the objects that the reloaded code has for the instance ids
 * that native code keeps across the reload. The host hands it to transfer through a GCHandle.
 */
using System.Collections.Generic;

namespace Unity.Private.Scripting.CodeReload
{
    internal sealed class CodeReloadContext
    {
        readonly IReadOnlyDictionary<ulong, object> _destinations;

        public CodeReloadContext(IReadOnlyDictionary<ulong, object> destinations)
        {
            _destinations = destinations;
        }

        public bool TryGetDestination(ulong instanceId, out object destination) => _destinations.TryGetValue(instanceId, out destination);
    }
}
