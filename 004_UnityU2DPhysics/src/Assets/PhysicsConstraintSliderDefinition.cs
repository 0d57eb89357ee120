/*
 * Stores a slider joint definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Constraint/Slider Definition",
        fileName = "PhysicsConstraintSliderDefinition",
        order    = 23)]
    public sealed class PhysicsConstraintSliderDefinition : PhysicsAssetBase<PhysicsSliderJointDefinition>
    {
        private protected override PhysicsSliderJointDefinition defaultValue => PhysicsSliderJointDefinition.defaultDefinition;
    }
}
