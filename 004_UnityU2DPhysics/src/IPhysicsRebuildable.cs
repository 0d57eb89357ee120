/*
 * An internal contract, so only this assembly implements the undo rebuild callback.
 */
namespace Unity.U2D.Physics
{
    // Implemented by components that need rebuilding after an undo replays
    // an edit.
    internal interface IPhysicsRebuildable
    {
        void RebuildAfterUndo();
    }
}
