/*
 * Awaits a delay but swallows TaskCanceledException, so cancelling the token ends the wait early
 * without throwing; ConfigureAwait(false) lets the code after it run on any thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Unity.Private.Scripting.AssemblyLoader
{
    internal static class TaskExtensions
    {
        public static async Task DelayIgnoreCancelled(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException) { }
        }
    }
}
