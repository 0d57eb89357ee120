/*
 * Keeps a simulation world asset's world alive through the registry for as long as this component
 * is enabled, and can mark its GameObject to survive scene loads. Enabling registers for transform
 * change callbacks, takes ownership of the asset and applies persistence. Disabling releases
 * ownership, which destroys the world when no other owner remains. A new asset while enabled, an
 * undo, or an edit-mode validation swaps ownership only if the asset differs from the one held.
 */
using UnityEngine;

namespace Unity.U2D.Physics
{
    [AddComponentMenu("Physics 2D (Core)/Physics Simulation", 10)]
    [DisallowMultipleComponent]
    [ExecuteAlways]
    [DefaultExecutionOrder(PhysicsExecutionOrder.Simulation)]
    [PhysicsCustomProperties]
    public sealed class PhysicsSimulation : MonoBehaviour, IPhysicsRebuildable, PhysicsCallbacks.ITransformChangedCallback
    {
        Assets.PhysicsSimulationWorld m_Owned;

        [SerializeField] internal Assets.PhysicsSimulationWorld m_SimulationWorld;
        [SerializeField] internal bool m_PersistAcrossScenes;

        public Assets.PhysicsSimulationWorld simulationWorld
        {
            get => m_SimulationWorld;
            set
            {
                if (m_SimulationWorld == value)
                    return;
                m_SimulationWorld = value;
                if (isActiveAndEnabled)
                    Reconcile();
            }
        }

        public bool persistAcrossScenes
        {
            get => m_PersistAcrossScenes;
            set
            {
                m_PersistAcrossScenes = value;
                if (isActiveAndEnabled)
                    ApplyPersistence();
            }
        }

        /// <summary>
        /// Gives the default PhysicsWorld when no asset is set or the registry holds no valid world
        /// for it.
        /// </summary>
        public PhysicsWorld world => PhysicsWorldRegistry.TryGetWorld(m_SimulationWorld, out var world) ? world : default;

        void OnEnable()
        {
            PhysicsWorld.RegisterTransformChange(transform, this);
            Acquire();
            ApplyPersistence();
        }

        void OnDisable()
        {
            Release();
            PhysicsWorld.UnregisterTransformChange(transform, this);
        }

        void PhysicsCallbacks.ITransformChangedCallback.OnTransformChanged(PhysicsEvents.TransformChangeEvent transformChangeEvent)
        {
            // Only hierarchy changes matter here, since only they can move the object to or away
            // from the root.
            if ((transformChangeEvent.changeReason & PhysicsEvents.TransformChangeEvent.ChangeReason.Hierarchy) == 0)
                return;
            ApplyPersistence();
        }

        void IPhysicsRebuildable.RebuildAfterUndo()
        {
            if (!isActiveAndEnabled)
                return;

            Reconcile();
            ApplyPersistence();
        }

        void OnValidate()
        {
            if (Application.isPlaying)
                return;

            if (!isActiveAndEnabled)
                return;

            Reconcile();
            ApplyPersistence();
        }

        void Acquire()
        {
            if (m_SimulationWorld == null)
                return;

            PhysicsWorldRegistry.AcquireOwner(m_SimulationWorld, this);
            // m_Owned records which asset to release later, even if simulationWorld is changed in
            // the meantime.
            m_Owned = m_SimulationWorld;
        }

        void Release()
        {
            if (m_Owned == null)
                return;
            PhysicsWorldRegistry.ReleaseOwner(m_Owned, this);
            m_Owned = null;
        }

        void Reconcile()
        {
            // With the asset unchanged nothing is released, so the world is not destroyed and
            // recreated.
            if (m_Owned == m_SimulationWorld)
                return;
            Release();
            Acquire();
        }

        void ApplyPersistence()
        {
            // Only root objects are kept across scene loads, so a parented object has its
            // serialized flag cleared; moving it back to the root later does not restore the flag.
            if (transform.parent != null)
            {
                m_PersistAcrossScenes = false;
                return;
            }

            // Edit mode never calls DontDestroyOnLoad; the flag only acts during play.
            if (Application.isPlaying && m_PersistAcrossScenes)
                DontDestroyOnLoad(gameObject);
        }
    }
}
