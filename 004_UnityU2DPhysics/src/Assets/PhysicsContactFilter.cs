/*
 * Stores a shape contact filter as a menu-created asset that starts from the engine's default
 * filter and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Area/Contact Filter",
        fileName = "PhysicsContactFilter",
        order    = 20)]
    public sealed class PhysicsContactFilter : PhysicsAssetBase<PhysicsShape.ContactFilter>
    {
        private protected override PhysicsShape.ContactFilter defaultValue => PhysicsShape.ContactFilter.defaultFilter;
    }
}
