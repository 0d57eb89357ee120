/*
 * Stores an ignore joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Ignore Definition",
        fileName = "PhysicsConstraintIgnoreDefinition",
        order    = 21)]
    public sealed class PhysicsConstraintIgnoreDefinition : PhysicsAssetBase<PhysicsIgnoreJointDefinition>
    {
        private protected override PhysicsIgnoreJointDefinition defaultValue => PhysicsIgnoreJointDefinition.defaultDefinition;
    }
}
