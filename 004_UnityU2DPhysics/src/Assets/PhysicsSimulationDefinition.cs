/*
 * Stores a world definition as a menu-created asset that starts from the engine's default
 * definition and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Simulation/Simulation Definition",
        fileName = "PhysicsSimulationDefinition",
        order    = 19)]
    public sealed class PhysicsSimulationDefinition : PhysicsAssetBase<PhysicsWorldDefinition>
    {
        private protected override PhysicsWorldDefinition defaultValue => PhysicsWorldDefinition.defaultDefinition;
    }
}
