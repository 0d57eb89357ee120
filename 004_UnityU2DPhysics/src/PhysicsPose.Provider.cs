/*
 * Serialized state. onBodyUpdate receives wrapped body updates whenever callbackSource is not
 * Pose, and m_Definition starts from the default definition, which OnProviderReset also restores.
 */
namespace Unity.U2D.Physics
{
    using System;
    using Unity.U2D.Physics.Assets;
    using UnityEngine;

    public sealed partial class PhysicsPose
    {
        [SerializeField] internal BodyUpdateUnityEvent onBodyUpdate = new();
        [SerializeField] internal PhysicsBodyDefinition m_Definition = PhysicsBodyDefinition.defaultDefinition;

        [Serializable]
        internal sealed class BodyUpdateUnityEvent : UnityEngine.Events.UnityEvent<PhysicsPoseCallbacks.BodyUpdateEvent>
        {
        }
    }
}
