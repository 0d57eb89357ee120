/*
 * Stores a relative joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Relative Definition",
        fileName = "PhysicsConstraintRelativeDefinition",
        order    = 22)]
    public sealed class PhysicsConstraintRelativeDefinition : PhysicsAssetBase<PhysicsRelativeJointDefinition>
    {
        private protected override PhysicsRelativeJointDefinition defaultValue => PhysicsRelativeJointDefinition.defaultDefinition;
    }
}
