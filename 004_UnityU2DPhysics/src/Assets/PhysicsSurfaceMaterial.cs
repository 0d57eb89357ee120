/*
 * Stores a shape surface material as a menu-created asset that starts from the engine's default
 * material and notifies listeners on edit.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Area/Surface Material",
        fileName = "PhysicsSurfaceMaterial",
        order    = 21)]
    public sealed class PhysicsSurfaceMaterial : PhysicsAssetBase<PhysicsShape.SurfaceMaterial>
    {
        private protected override PhysicsShape.SurfaceMaterial defaultValue => PhysicsShape.SurfaceMaterial.defaultMaterial;
    }
}
