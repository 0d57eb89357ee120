/*
 * Stores a wheel joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Wheel Definition",
        fileName = "PhysicsConstraintWheelDefinition",
        order    = 24)]
    public sealed class PhysicsConstraintWheelDefinition : PhysicsAssetBase<PhysicsWheelJointDefinition>
    {
        private protected override PhysicsWheelJointDefinition defaultValue => PhysicsWheelJointDefinition.defaultDefinition;
    }
}
