/*
 * Throws InvalidOperationException naming the property, the mode switch and the required mode when
 * a setter is used outside that mode.
 */
using System;

namespace Unity.U2D.Physics
{
    internal static class PhysicsSourceGuard
    {
        public static void Require(bool inUsingMode, string property, string source, string requiredMode)
        {
            if (inUsingMode)
                return;

            throw new InvalidOperationException($"Cannot set '{property}' unless '{source}' is {requiredMode}: it is only used in that mode. Set '{source}' to {requiredMode} first.");
        }
    }
}
