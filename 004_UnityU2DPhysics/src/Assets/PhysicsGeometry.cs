/*
 * Geometry assets hold one shape value. The non-generic base lets callers ask for a shape proxy
 * and check composability without knowing T. The generic class keeps the value, resets it to the
 * subclass default, and raises Changed on validation and destruction. Its static Resolve picks
 * between the component's inline value and an assigned asset.
 */
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    // Non-generic root for geometry assets. Exposes the proxy provider so
    // consumers that only need to resolve a shape don't have to know the
    // concrete T.
    public abstract class PhysicsGeometryBase : PhysicsAssetBase
    {
        internal abstract bool TryGetShapeProxy(out PhysicsShape.ShapeProxy proxy);

        private protected PhysicsGeometryBase() { }

        /// <summary>
        /// False unless a subclass overrides it.
        /// </summary>
        internal virtual bool isComposable => false;
    }

    // Asset type whose payload is a single geometry value stored directly on
    // the asset.
    public abstract class PhysicsGeometry<T> : PhysicsGeometryBase
    {
        public T value;

        private protected abstract T defaultValue { get; }

        private protected PhysicsGeometry() { }

        // Resolves what the enclosing component provides: the inline local value
        // when the asset is null, the asset's value when it exists. A destroyed
        // asset resolves to the default.
        internal static T Resolve(PhysicsGeometry<T> asset, T local) =>
            (object)asset != null ? (asset != null ? asset.value : default) : local;

        private void Reset() => value = defaultValue;

        private void OnValidate() => RaiseChanged();

        private void OnDestroy() => RaiseChanged();
    }
}
