/*
 * In composite mode OnCreatePhysics creates no body. SetComposite ignores an unchanged value and
 * otherwise calls Rebuild.
 */
namespace Unity.U2D.Physics
{
    public sealed partial class PhysicsPose
    {
        public bool compositeMode => m_Composite != null;

        public PhysicsAreaComposite composite => m_Composite;

        internal void SetComposite(PhysicsAreaComposite physicsAreaComposite)
        {
            if (m_Composite == physicsAreaComposite)
            {
                return;
            }
            m_Composite = physicsAreaComposite;

            Rebuild();
        }
    }
}
