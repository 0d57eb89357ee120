/*
 * Shows assemblies with unresolved references as sticky warnings and keeps each warning's
 * identifier so that Clear can remove them all together.
 */
using Unity.Scripting;
using System.Collections.Generic;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal sealed class StickyLogUserAssemblyValidationReporter : IUserAssemblyValidationReporter
    {
        private readonly List<int> _stickyLogIdentifiers = new();

        public void Clear()
        {
            // Removes every recorded warning and then empties the list, so a second Clear does
            // nothing.
            foreach (var logIdentifier in _stickyLogIdentifiers)
            {
                Debug.RemoveStickyLog(logIdentifier);
            }

            _stickyLogIdentifiers.Clear();
        }

        /// <summary>
        /// Each call adds a new warning, so reporting the same assembly twice shows two until
        /// Clear.
        /// </summary>
        public void Report(string assemblyName, string assemblyPath, string message)
        {
            _stickyLogIdentifiers.Add(Debug.LogStickyWarning(
                $"Assembly '{assemblyPath}' has references that cannot be resolved, and may fail when it uses them:\n{message}"));
        }
    }
}
