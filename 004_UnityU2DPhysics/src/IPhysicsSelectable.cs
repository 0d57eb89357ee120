/*
 * A public two-method contract that code outside this assembly may implement.
 */
namespace Unity.U2D.Physics
{
    // Implemented by components that react to being selected and deselected.
    public interface IPhysicsSelectable
    {
        void Select();
        void Deselect();
    }
}
