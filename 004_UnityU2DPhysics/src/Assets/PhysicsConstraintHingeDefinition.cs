/*
 * Stores a hinge joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Hinge Definition",
        fileName = "PhysicsConstraintHingeDefinition",
        order    = 20)]
    public sealed class PhysicsConstraintHingeDefinition : PhysicsAssetBase<PhysicsHingeJointDefinition>
    {
        private protected override PhysicsHingeJointDefinition defaultValue => PhysicsHingeJointDefinition.defaultDefinition;
    }
}
