/*
 * Base component that builds a subclass's physics objects either in the default world or in the
 * world the registry creates for a chosen simulation world asset. Enabling subscribes to registry
 * changes, takes registry ownership of the selected asset and calls OnCreatePhysics with the
 * resolved world. Disabling tears physics down before releasing ownership, since the last release
 * can destroy the world. Apply compares the owned asset and the built world with the current
 * selection and rebuilds only on a mismatch, and registry changes call it. RequestRebuild rebuilds
 * at once in edit mode and defers to the next PostSimulate during play.
 */
using UnityEngine;

namespace Unity.U2D.Physics
{
    [ExecuteAlways]
    public abstract class PhysicsWorldProvider : MonoBehaviour, IPhysicsRebuildable
    {
        public enum SimulationSource
        {
            DefaultWorld,
            SimulationWorld,
        }

        bool m_SubscribedRegistry;
        /// <summary>
        /// The world passed to the last successful OnCreatePhysics; reset to default whenever
        /// physics is destroyed.
        /// </summary>
        PhysicsWorld m_BuiltWorld;
        bool m_RebuildPending;
        bool m_Rebuilding;
        PhysicsEvents.PostSimulateEventHandler m_OnPostSimulateRebuildHandler;
        System.Action m_OnWorldsChangedHandler;
        /// <summary>
        /// The asset this provider holds registry ownership of; null while the default world is
        /// used or nothing is acquired.
        /// </summary>
        Assets.PhysicsSimulationWorld m_Owned;

        [SerializeField] internal SimulationSource m_Source;
        [SerializeField] internal Assets.PhysicsSimulationWorld m_SimulationWorld;

        internal event System.Action EnabledChanged;

        protected abstract void OnCreatePhysics(PhysicsWorld world);
        protected abstract void OnDestroyPhysics();

        public SimulationSource source
        {
            get => m_Source;
            set => m_Source = value;
        }

        public Assets.PhysicsSimulationWorld simulationWorld
        {
            get => m_SimulationWorld;
            set
            {
                // A non-null asset is checked against source being SimulationWorld, so source
                // should be set first.
                if (value != null)
                    PhysicsSourceGuard.Require(source == SimulationSource.SimulationWorld, nameof(simulationWorld), nameof(source), nameof(SimulationSource.SimulationWorld));
                m_SimulationWorld = value;
            }
        }

        /// <summary>
        /// Gives the default PhysicsWorld when the selection cannot be resolved.
        /// </summary>
        public PhysicsWorld resolvedWorld => TryResolveWorld(out var world) ? world : default;

        protected virtual void OnProviderEnable() { }
        protected virtual void OnProviderDisable() { }

        protected virtual void OnBeforeCreatePhysics() { }
        protected virtual void OnAfterDestroyPhysics() { }
        protected virtual bool NeedsUndoRebuild() => true;
        protected virtual void OnProviderReset() { }

        /// <summary>
        /// Restores the defaults, lets the subclass reset its own fields, then lets the optional
        /// defaults hook adjust the component.
        /// </summary>
        void Reset()
        {
            m_Source = SimulationSource.DefaultWorld;
            m_SimulationWorld = null;
            OnProviderReset();
            PhysicsComponentDefaultsHook.apply?.Invoke(this);
        }

        void OnEnable()
        {
            SubscribeRegistry();
            OnProviderEnable();
            OnBeforeCreatePhysics();
            Rebuild();
            EnabledChanged?.Invoke();
        }

        void OnDisable()
        {
            // Dropping a pending deferred rebuild first stops it from recreating physics after the
            // component is disabled.
            UnsubscribePostSimulate();
            DestroyPhysicsInternal();
            OnAfterDestroyPhysics();
            // Release comes after destruction because releasing the last owner destroys the world,
            // and the subclass should remove its objects while that world is still valid.
            ReleaseWorld();
            OnProviderDisable();
            UnsubscribeRegistry();
            EnabledChanged?.Invoke();
        }

        void IPhysicsRebuildable.RebuildAfterUndo()
        {
            if (!isActiveAndEnabled || !NeedsUndoRebuild())
                return;

            // SubscribeRegistry adds the handler without checking m_SubscribedRegistry, so the
            // handler is removed before it is added back.
            UnsubscribeRegistry();
            DestroyPhysicsInternal();
            OnAfterDestroyPhysics();
            SubscribeRegistry();
            OnBeforeCreatePhysics();
            Rebuild();
        }

        public void Apply()
        {
            var source = m_Source == SimulationSource.SimulationWorld ? m_SimulationWorld : null;
            // Example: switching source from DefaultWorld to SimulationWorld with asset X set
            // compares m_Owned null against X, so a rebuild runs; an unchanged selection with a
            // valid, matching built world does nothing.
            if (m_Owned != source || !m_BuiltWorld.isValid
                || !TryResolveWorld(out var world) || m_BuiltWorld != world)
            {
                Rebuild();
            }
        }

        bool TryResolveWorld(out PhysicsWorld world)
        {
            // The default world source always resolves; a simulation world source fails when no
            // asset is set or the registry has no valid world for it.
            if (m_Source == SimulationSource.SimulationWorld)
            {
                if (m_SimulationWorld != null)
                    return PhysicsWorldRegistry.TryGetWorld(m_SimulationWorld, out world);
                world = default;
                return false;
            }

            world = PhysicsWorld.defaultWorld;
            return true;
        }

        void AcquireWorld()
        {
            var source = m_Source == SimulationSource.SimulationWorld ? m_SimulationWorld : null;

            // With the same asset still selected, acquiring again leaves the registry's owner list
            // as it is but recreates the registry entry if it was torn down, for example by
            // DestroyAllWorlds.
            if (m_Owned == source)
            {
                if (source != null)
                    PhysicsWorldRegistry.AcquireOwner(source, this);
                return;
            }

            // A different selection drops the old ownership first; selecting DefaultWorld leaves
            // m_Owned null.
            ReleaseWorld();

            if (source != null)
            {
                PhysicsWorldRegistry.AcquireOwner(source, this);
                m_Owned = source;
            }
        }

        void ReleaseWorld()
        {
            if (m_Owned == null)
                return;
            PhysicsWorldRegistry.ReleaseOwner(m_Owned, this);
            m_Owned = null;
        }

        protected void Rebuild()
        {
            // Reentrancy guard: AcquireWorld can raise the registry's changed event, which reaches
            // OnWorldsChanged, then Apply and Rebuild again on this same component.
            if (m_Rebuilding)
                return;
            m_Rebuilding = true;
            try
            {
                DestroyPhysicsInternal();
                AcquireWorld();

                // If the world cannot be resolved, physics stays destroyed and m_BuiltWorld stays
                // default, so the next Apply rebuilds.
                if (!TryResolveWorld(out var world))
                    return;

                OnCreatePhysics(world);
                m_BuiltWorld = world;
            }
            finally
            {
                m_Rebuilding = false;
            }
        }

        protected void RequestRebuild()
        {
            if (!Application.isPlaying)
            {
                Rebuild();
                return;
            }

            // Repeated requests before the next PostSimulate collapse into a single rebuild.
            if (m_RebuildPending)
                return;
            m_RebuildPending = true;
            PhysicsEvents.PostSimulate += m_OnPostSimulateRebuildHandler ??= OnPostSimulateRebuild;
        }

        void OnPostSimulateRebuild(PhysicsWorld world, float deltaTime)
        {
            UnsubscribePostSimulate();
            // this == null uses Unity's destroyed-object check, so a component destroyed while the
            // rebuild was pending does nothing.
            if (this == null || !isActiveAndEnabled)
                return;
            Rebuild();
        }

        void UnsubscribePostSimulate()
        {
            // m_RebuildPending shows whether the handler is attached, so it is only removed after
            // being added.
            if (!m_RebuildPending)
                return;
            PhysicsEvents.PostSimulate -= m_OnPostSimulateRebuildHandler;
            m_RebuildPending = false;
        }

        void DestroyPhysicsInternal()
        {
            OnDestroyPhysics();
            m_BuiltWorld = default;
        }

        void SubscribeRegistry()
        {
            PhysicsWorldRegistry.changed += m_OnWorldsChangedHandler ??= OnWorldsChanged;
            m_SubscribedRegistry = true;
        }

        void UnsubscribeRegistry()
        {
            if (!m_SubscribedRegistry)
                return;
            PhysicsWorldRegistry.changed -= m_OnWorldsChangedHandler;
            m_SubscribedRegistry = false;
        }

        void OnWorldsChanged()
        {
            if (this == null || !isActiveAndEnabled)
                return;
            Apply();
        }
    }
}
