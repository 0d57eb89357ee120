/*
 * Stores a fixed joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Fixed Definition",
        fileName = "PhysicsConstraintFixedDefinition",
        order    = 19)]
    public sealed class PhysicsConstraintFixedDefinition : PhysicsAssetBase<PhysicsFixedJointDefinition>
    {
        private protected override PhysicsFixedJointDefinition defaultValue => PhysicsFixedJointDefinition.defaultDefinition;
    }
}
