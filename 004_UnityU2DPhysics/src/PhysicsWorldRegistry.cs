/*
 * Shares one PhysicsWorld per simulation world asset among the objects that use it. The first
 * AcquireOwner for an asset creates the world from the asset's active definition and subscribes to
 * the asset and its definition, so later edits are pushed into the live world; each further owner
 * is recorded once. When ReleaseOwner removes the last owner, the world is destroyed with the key
 * from SetOwner and the entry is removed. Creating or removing an entry raises changed;
 * DestroyAllWorlds clears every entry without raising it.
 */
using System;
using System.Collections.Generic;
using Unity.Scripting.LifecycleManagement;
using UnityEngine;

namespace Unity.U2D.Physics
{
    static class PhysicsWorldRegistry
    {
        sealed class Entry
        {
            public PhysicsWorld world;
            /// <summary>
            /// The value returned by SetOwner, needed to destroy the world later.
            /// </summary>
            public int ownerKey;
            public Assets.PhysicsSimulationWorld asset;
            /// <summary>
            /// The definition currently listened to, kept apart from the asset so the subscription
            /// can follow a replaced definition reference.
            /// </summary>
            public Assets.PhysicsSimulationDefinition subscribedDefinition;
            public Action onChanged;
            public readonly List<UnityEngine.Object> owners = new();
        }

        [NoAutoStaticsCleanup]
        static readonly Dictionary<Assets.PhysicsSimulationWorld, Entry> s_Worlds = new();
        [NoAutoStaticsCleanup]
        static readonly PhysicsEventList s_Changed = new();

        internal static event Action changed
        {
            add => s_Changed.Add(value);
            remove => s_Changed.Remove(value);
        }

        internal static PhysicsWorld AcquireOwner(Assets.PhysicsSimulationWorld asset, UnityEngine.Object owner)
        {
            // A null asset means the default world; nothing is recorded and no release is needed.
            if (asset == null)
                return PhysicsWorld.defaultWorld;

            if (!s_Worlds.TryGetValue(asset, out var entry))
            {
                entry = new Entry { world = PhysicsWorld.Create(asset.activeDefinition), asset = asset };
                // The entry is stored even when creation fails, so TryGetWorld reports no world
                // while owners are still counted.
                if (entry.world.isValid)
                {
                    entry.world.userData = asset.userData;
                    entry.ownerKey = entry.world.SetOwner(asset);
                }

                s_Worlds.Add(asset, entry);
                Subscribe(entry);
                s_Changed.Invoke();
            }

            // Owners are unique, so repeated acquires by one object need one release. Example: A
            // and B acquire X, giving [A, B]; A releases, leaving [B] with the world alive; B
            // releases, the list empties and the world is destroyed.
            if (!entry.owners.Contains(owner))
                entry.owners.Add(owner);
            return entry.world;
        }

        internal static void ReleaseOwner(Assets.PhysicsSimulationWorld asset, UnityEngine.Object owner)
        {
            if (asset == null || !s_Worlds.TryGetValue(asset, out var entry))
                return;

            entry.owners.Remove(owner);
            if (entry.owners.Count > 0)
                return;

            Unsubscribe(entry);
            // The default world is never destroyed here.
            if (entry.world.isValid && !entry.world.isDefaultWorld)
                entry.world.Destroy(entry.ownerKey);
            s_Worlds.Remove(asset);
            s_Changed.Invoke();
        }

        static void Subscribe(Entry entry)
        {
            // One delegate per entry is stored so it can later be removed from both events.
            entry.onChanged = () => ReapplyAsset(entry);
            entry.asset.changed += entry.onChanged;
            entry.subscribedDefinition = entry.asset.definition;
            if (entry.subscribedDefinition != null)
            {
                entry.subscribedDefinition.Changed += entry.onChanged;
            }
        }

        static void ReapplyAsset(Entry entry)
        {
            if (!entry.world.isValid || entry.world.isDefaultWorld)
                return;

            // The subscription follows asset.definition, while the world itself receives
            // asset.activeDefinition.
            if (entry.subscribedDefinition != entry.asset.definition)
            {
                if (entry.subscribedDefinition != null)
                    entry.subscribedDefinition.Changed -= entry.onChanged;
                entry.subscribedDefinition = entry.asset.definition;
                if (entry.subscribedDefinition != null)
                    entry.subscribedDefinition.Changed += entry.onChanged;
            }

            entry.world.definition = entry.asset.activeDefinition;
            entry.world.userData = entry.asset.userData;
        }

        static void Unsubscribe(Entry entry)
        {
            // A null onChanged means the entry is already unsubscribed, so a second call does
            // nothing.
            if (entry.onChanged == null)
                return;
            entry.asset.changed -= entry.onChanged;
            if (entry.subscribedDefinition != null)
                entry.subscribedDefinition.Changed -= entry.onChanged;
            entry.onChanged = null;
            entry.subscribedDefinition = null;
        }

        internal static bool TryGetWorld(Assets.PhysicsSimulationWorld asset, out PhysicsWorld world)
        {
            if (asset != null && s_Worlds.TryGetValue(asset, out var entry) && entry.world.isValid)
            {
                world = entry.world;
                return true;
            }

            world = default;
            return false;
        }

        /// <summary>
        /// Includes assets whose world failed to create.
        /// </summary>
        internal static IReadOnlyCollection<Assets.PhysicsSimulationWorld> liveWorlds => s_Worlds.Keys;

        /// <summary>
        /// Returns the entry's own list rather than a copy, so it reflects later acquires and
        /// releases.
        /// </summary>
        internal static IReadOnlyList<UnityEngine.Object> OwnersOf(Assets.PhysicsSimulationWorld asset)
            => s_Worlds.TryGetValue(asset, out var entry) ? entry.owners : Array.Empty<UnityEngine.Object>();

        [OnEnteringPlayMode]
        [OnExitingPlayMode]
        [OnCodeUnloading]
        static void Teardown() => DestroyAllWorlds();

        internal static void DestroyAllWorlds()
        {
            foreach (var entry in s_Worlds.Values)
            {
                Unsubscribe(entry);
                if (entry.world.isValid && !entry.world.isDefaultWorld)
                    entry.world.Destroy(entry.ownerKey);
            }

            s_Worlds.Clear();
        }

        [OnCodeUnloading]
        static void ClearSubscribers() => s_Changed.Clear();
    }
}
