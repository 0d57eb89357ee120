/*
 * Stores a distance joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Distance Definition",
        fileName = "PhysicsConstraintDistanceDefinition",
        order    = 18)]
    public sealed class PhysicsConstraintDistanceDefinition : PhysicsAssetBase<PhysicsDistanceJointDefinition>
    {
        private protected override PhysicsDistanceJointDefinition defaultValue => PhysicsDistanceJointDefinition.defaultDefinition;
    }
}
