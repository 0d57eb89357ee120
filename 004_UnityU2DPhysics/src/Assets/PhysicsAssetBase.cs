/*
 * Two abstract ScriptableObject bases give editor-authored assets one inline value plus a change
 * notification. The non-generic root owns the listener list behind Changed. The generic subclass
 * stores the value and fills it from defaultValue when Unity resets the asset. It raises Changed
 * on validation and on destruction, so listeners hear about Inspector edits without polling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    // Non-generic root for Physics assets.
    public abstract class PhysicsAssetBase : ScriptableObject
    {
        /// <summary>
        /// Created on the first subscription, so an asset nobody listens to allocates no list;
        /// while it is null, RaiseChanged does nothing.
        /// </summary>
        private PhysicsEventList m_Changed;

        // Serialized name of the asset's inline value field.
        internal const string ValueFieldName = "value";

        /// <summary>
        /// A private protected constructor limits subclasses to this assembly.
        /// </summary>
        private protected PhysicsAssetBase() { }

        // Raised whenever the asset's value changes or the asset is destroyed.
        public event Action Changed
        {
            add => (m_Changed ??= new PhysicsEventList()).Add(value);
            remove => m_Changed?.Remove(value);
        }

        // Subclasses call RaiseChanged from their Unity lifecycle callbacks
        // (OnValidate, OnDestroy) to fan the event out to subscribers.
        private protected void RaiseChanged() => m_Changed?.Invoke();

        // Entry point for code that edits the asset outside of OnValidate.
        internal void NotifyChanged() => RaiseChanged();

        // True when the managed reference exists but Unity reports the
        // underlying object as destroyed.
        internal static bool IsMissing(UnityEngine.Object reference) =>
            (object)reference != null && reference == null;

        // Serialized Definition fields that the Inspector hides for this asset.
        internal virtual IReadOnlyList<string> hiddenValueFields => Array.Empty<string>();
    }

    // Asset type whose payload is a value of type T stored inline on the
    // ScriptableObject.
    public abstract class PhysicsAssetBase<T> : PhysicsAssetBase
    {
        public T value;

        private protected abstract T defaultValue { get; }

        private protected PhysicsAssetBase() { }

        /// <summary>
        /// Unity calls Reset from the Inspector's Reset command, so each subclass only has to name
        /// its starting value.
        /// </summary>
        private void Reset() => value = defaultValue;

        private void OnValidate() => RaiseChanged();

        /// <summary>
        /// Listeners still hear from the asset as it goes away, before later checks see it as
        /// missing.
        /// </summary>
        private void OnDestroy() => RaiseChanged();
    }
}
