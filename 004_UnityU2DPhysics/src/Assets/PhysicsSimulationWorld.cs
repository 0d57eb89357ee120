/*
 * A world asset points at an optional definition asset and user data, and raises an internal
 * changed event when either is set from code or edited in the Inspector. It stands apart from
 * PhysicsAssetBase, so it repeats the lazy listener pattern. Unlike those assets, it raises
 * nothing when destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Simulation/Simulation World",
        fileName = "PhysicsSimulationWorld",
        order    = 20)]
    public sealed class PhysicsSimulationWorld : ScriptableObject
    {
        // Reference to a PhysicsSimulationDefinition asset. Null falls
        // back to the engine-side defaults in activeDefinition.
        [SerializeField]
        private PhysicsSimulationDefinition m_Definition;

        [SerializeField]
        private PhysicsUserData m_UserData;

        /// <summary>
        /// Stays null until the first subscription.
        /// </summary>
        private PhysicsEventList m_Changed;

        public PhysicsSimulationDefinition definition
        {
            get => m_Definition;
            // Raises even when the same reference is assigned again, so listeners must tolerate
            // repeated notifications.
            set
            {
                m_Definition = value;
                RaiseChanged();
            }
        }

        // Resolves a missing definition asset to the engine-side default.
        public PhysicsWorldDefinition activeDefinition => m_Definition != null ? m_Definition.value : PhysicsWorldDefinition.defaultDefinition;

        public PhysicsUserData userData
        {
            get => m_UserData;
            set
            {
                m_UserData = value;
                RaiseChanged();
            }
        }

        /// <summary>
        /// Internal and lower-case, unlike the public Changed on the asset bases.
        /// </summary>
        internal event Action changed
        {
            add => (m_Changed ??= new PhysicsEventList()).Add(value);
            remove => m_Changed?.Remove(value);
        }

        private void OnValidate() => RaiseChanged();

        private void RaiseChanged() => m_Changed?.Invoke();
    }
}
