/*
 * One code reload as the host sees it. The host makes one for each reload and hands it to transfer
 * through a GCHandle; the objects that the reloaded code has come in transfer's destination roots.
 */
namespace Unity.Private.Scripting.CodeReload
{
    internal sealed class CodeReloadContext
    {
    }
}
