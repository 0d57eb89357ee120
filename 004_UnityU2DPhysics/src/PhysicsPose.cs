/*
 * Wraps one 2D physics body for a scene object. OnCreatePhysics builds the body from the active
 * definition, with position and rotation projected from the 3D transform onto the world's
 * transform plane, unless a composite is assigned. While the component is enabled, transform
 * changes whose reason matches the mask are copied onto the body. Body updates go either to a
 * chosen target or to a serialized UnityEvent. BodyCreated and BodyDestroyed tell dependents when
 * the body appears or goes, and the static PoseCreated hook wakes dependents still looking for a
 * pose. ApplyDefinition pushes edits onto a live body while keeping its pose and, in play, its
 * motion.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Scripting.LifecycleManagement;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    [DisallowMultipleComponent, ExecuteAlways]
    [DefaultExecutionOrder(PhysicsExecutionOrder.Pose)]
    [AddComponentMenu("Physics 2D (Core)/Physics Pose", 20)]
    [PhysicsCustomProperties]
    public sealed partial class PhysicsPose : PhysicsWorldProvider, PhysicsCallbacks.ITransformChangedCallback, PhysicsCallbacks.IBodyUpdateCallback, IPhysicsSelectable
    {
        /// <summary>
        /// Default flag mask for transformChangeReasons. OnTransformChanged ignores any change
        /// whose reason shares no bit with the mask in use, so clearing a flag stops that kind of
        /// change from moving the body.
        /// </summary>
        public const PhysicsWorld.TransformChangeReason defaultTransformChangeReasons = (PhysicsWorld.TransformChangeReason)27;

        /// <summary>
        /// Handle of the body this component created, together with the key from SetOwner that
        /// DestroyBody must pass back to destroy it. Both are cleared together.
        /// </summary>
        PhysicsBody m_Body;
        int m_OwnerKey;

        internal PhysicsUserData userData
        {
            get => m_UserData;
            set => m_UserData = value;
        }

        public CallbackSourceType callbackSource
        {
            get => m_CallbackSource;
            set => m_CallbackSource = value;
        }

        public MonoBehaviour callbackTarget
        {
            get => m_CallbackTarget;
            set
            {
                // Clearing the target is always allowed. A non-null target is accepted only when
                // callbackSource is Bodies or Pose, the two modes that read it; otherwise Require
                // throws InvalidOperationException.
                if (value != null)
                {
                    PhysicsSourceGuard.Require(
                        callbackSource == CallbackSourceType.Bodies || callbackSource == CallbackSourceType.Pose,
                        nameof(callbackTarget), nameof(callbackSource), "Bodies or Pose");

                    // Physics components are rejected here, and Dispatchable filters them out
                    // again at dispatch, so a value written straight into the serialized field
                    // still receives nothing.
                    if (PhysicsCallbackTarget.IsPackageComponent(value))
                    {
                        throw new ArgumentException($"Cannot set '{nameof(callbackTarget)}' to a {value.GetType().Name}: " +
                            "a physics component receives callbacks rather than handling them, so they would never reach your own code.",
                            nameof(value));
                    }
                }

                m_CallbackTarget = value;
            }
        }

        public PhysicsBody body => m_Body;

        public PhysicsBodyDefinition definition
        {
            get => m_Definition;
            set => m_Definition = value;
        }

        /// <summary>
        /// The asset's definition wins whenever an asset is assigned; the inline definition is used
        /// only without one.
        /// </summary>
        public PhysicsBodyDefinition activeDefinition => m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;

        public PhysicsWorld.TransformChangeReason transformChangeReasons
        {
            get => m_TransformChangeReasons;
            set => m_TransformChangeReasons = value;
        }

        /// <summary>
        /// Asset whose Changed event currently holds the handler. It is kept apart from
        /// m_DefinitionAsset so that unsubscribing reaches the right asset even if the field was
        /// reassigned in between.
        /// </summary>
        Unity.U2D.Physics.Assets.PhysicsPoseDefinition m_SubscribedDefinitionAsset;
        Action m_OnAssetChangedHandler;
        PhysicsAreaComposite m_SubscribedComposite;

        /// <summary>
        /// Each foreach builds a new enumerator that reads the body's shapes at that moment.
        /// </summary>
        public AreaEnumerable areas => new(m_Body);

        public readonly struct AreaEnumerable
        {
            readonly PhysicsBody m_Body;

            public AreaEnumerator GetEnumerator() => new(m_Body);

            internal AreaEnumerable(PhysicsBody body) { m_Body = body; }
        }

        public ref struct AreaEnumerator
        {
            NativeArray<PhysicsShape> m_Shapes;
            /// <summary>
            /// Entity ids already yielded, so an area that owns several shapes on this body is
            /// returned only once.
            /// </summary>
            NativeHashSet<EntityId> m_Seen;
            int m_Index;

            public PhysicsArea Current { readonly get; private set; }

            public bool MoveNext()
            {
                // m_Index starts at -1. For an invalid body the default shape array has length 0,
                // so the loop ends at once. Shapes whose owner is not a PhysicsArea are skipped.
                while (++m_Index < m_Shapes.Length)
                {
                    var area = m_Shapes[m_Index].owner as PhysicsArea;
                    if (area != null && m_Seen.Add(area.GetEntityId()))
                    {
                        Current = area;
                        return true;
                    }
                }

                Current = null;
                return false;
            }

            /// <summary>
            /// foreach calls this pattern-based Dispose on the ref struct, which frees the Temp
            /// allocations. The IsCreated checks cover the default arrays left for an invalid body.
            /// </summary>
            public void Dispose()
            {
                if (m_Shapes.IsCreated)
                {
                    m_Shapes.Dispose();
                }
                if (m_Seen.IsCreated)
                {
                    m_Seen.Dispose();
                }
            }

            internal AreaEnumerator(PhysicsBody body)
            {
                Current = null;
                m_Index = -1;
                if (!body.isValid)
                {
                    m_Shapes = default;
                    m_Seen = default;
                    return;
                }

                m_Shapes = body.GetShapes(Allocator.Temp);
                // Capacity is the shape count, the most distinct areas the body can yield.
                m_Seen = new NativeHashSet<EntityId>(body.shapeCount, Allocator.Temp);
            }
        }

        [NoAutoStaticsCleanup]
        static readonly PhysicsEventList<PhysicsPose> s_PoseCreated = new();

        /// <summary>
        /// Static hook raised by every pose as it enables. Providers waiting for an Auto pose
        /// subscribe here and retry.
        /// </summary>
        internal static event Action<PhysicsPose> PoseCreated
        {
            add => s_PoseCreated.Add(value);
            remove => s_PoseCreated.Remove(value);
        }

        /// <summary>
        /// The list is exempt from automatic statics cleanup, so it is emptied here and on code
        /// unloading to drop handlers of components from before the transition.
        /// </summary>
        [OnEnteringPlayMode, OnExitingPlayMode]
        static void OnPlayModeChanged() => s_PoseCreated.Clear();

        protected override void OnProviderEnable()
        {
            // Lets OnTransformChanged receive this transform's changes; OnProviderDisable removes
            // the registration.
            PhysicsWorld.RegisterTransformChange(transform, this);
            m_SubscribedComposite = m_Composite;

            // Waiting providers react by calling Apply, which rebuilds only if this pose has a
            // valid body at that moment.
            s_PoseCreated.Invoke(this);
        }

        protected override void OnProviderDisable()
        {
            PhysicsWorld.UnregisterTransformChange(transform, this);
        }

        protected override void OnBeforeCreatePhysics()
        {
            // The asset handler is attached before physics is built and detached after it is
            // destroyed, bracketing the body's lifetime.
            SubscribeAssets();
        }

        protected override void OnAfterDestroyPhysics()
        {
            UnsubscribeAssets();
        }

        /// <summary>
        /// Undo forces a rebuild only when no body exists.
        /// </summary>
        protected override bool NeedsUndoRebuild() => !m_Body.isValid;

        protected override void OnCreatePhysics(PhysicsWorld world)
        {
            // In composite mode no body is created, so body stays invalid and BodyCreated is not
            // raised.
            if (compositeMode)
                return;

            var physicsBodyDefinition = activeDefinition;
            // The definition's own position and rotation are replaced by the transform's, so the
            // body starts where the object is.
            SeedPose(ref physicsBodyDefinition, world);

            m_Body = PhysicsBody.Create(world, physicsBodyDefinition);
            if (m_Body.isValid)
            {
                m_Body.transformObject = transform;
                m_Body.userData = userData;
                m_Body.callbackTarget = resolvedCallbackTarget;
                // The key is kept for Destroy. BodyCreated fires only for a valid body, so
                // dependents rebuild on a usable handle.
                m_OwnerKey = m_Body.SetOwner(this);

                BodyCreated?.Invoke(this);
            }
        }

        protected override void OnDestroyPhysics()
        {
            DestroyBody();
        }

        void DestroyBody()
        {
            if (!m_Body.isValid)
                return;
            // The handle and key are cleared before BodyDestroyed fires, so handlers reading body
            // no longer see the destroyed one.
            m_Body.Destroy(m_OwnerKey);
            m_Body = default;
            m_OwnerKey = 0;

            BodyDestroyed?.Invoke(this);
        }

        protected override void OnProviderReset()
        {
            m_Definition = PhysicsBodyDefinition.defaultDefinition;
        }

        public override string ToString() => m_Body.ToString();

        [OnCodeUnloading]
        static void OnCodeUnloading() => s_PoseCreated.Clear();

        public event Action<PhysicsPose> BodyCreated;
        public event Action<PhysicsPose> BodyDestroyed;

        public void ApplyDefinition()
        {
            if (!m_Body.isValid)
            {
                return;
            }

            // The pose is re-seeded from the transform, so applying a definition never moves the
            // body to the definition's stored position; SeedMotion carries the current motion
            // over.
            var def = activeDefinition;
            SeedPose(ref def, m_Body.world);
            SeedMotion(ref def);

            m_Body.definition = def;
            m_Body.userData = userData;
            m_Body.callbackTarget = resolvedCallbackTarget;
        }

        /// <summary>
        /// Sets the body's transform directly and writes it; does nothing without a body.
        /// </summary>
        internal void SetPose(PhysicsTransform pose)
        {
            if (!m_Body.isValid)
                return;

            m_Body.transform = pose;
            m_Body.WritePose();
        }

        MonoBehaviour dispatchTarget => PhysicsCallbackTarget.Dispatchable(m_CallbackTarget);

        /// <summary>
        /// Off gives the body no callback target. Bodies hands it the user's target, or null if
        /// that target is a physics component. Pose, Events and any other value route callbacks to
        /// this component's OnBodyUpdate2D.
        /// </summary>
        object resolvedCallbackTarget => callbackSource switch
        {
            CallbackSourceType.Off => null,
            CallbackSourceType.Bodies => dispatchTarget,
            _ => this,
        };

        void SeedPose(ref PhysicsBodyDefinition def, PhysicsWorld world)
        {
            var plane = world.transformPlane;
            var custom = world.transformPlaneCustom;

            // Projects the 3D transform onto the world's transform plane; OnTransformChanged uses
            // the same projection.
            def.position = PhysicsMath.ToPosition2D(transform.position, plane, in custom);
            def.rotation = PhysicsRotate.FromRadians(PhysicsMath.ToRotation2D(transform.rotation, plane, in custom));
        }

        // Preserve motion across definition changes.
        //
        // Linear velocity, angular velocity and awake state live on the attached PhysicsBody
        // at runtime, and "PhysicsBody.definition =" applies the definition field by field -
        // which would reset them to the definition's own values.
        void SeedMotion(ref PhysicsBodyDefinition def)
        {
            // In edit mode the definition's own velocities and awake flag are applied unchanged.
            if (!Application.isPlaying)
                return;

            def.linearVelocity = m_Body.linearVelocity;
            def.angularVelocity = m_Body.angularVelocity;
            def.awake = m_Body.awake;
        }

        PhysicsWorld.TransformChangeReason m_TransformChangeReasons = defaultTransformChangeReasons;

        void SubscribeAssets()
        {
            if (m_DefinitionAsset == null) return;
            // The handler is created once and cached, so the same delegate instance can be removed
            // later; m_SubscribedDefinitionAsset records which asset holds it.
            m_DefinitionAsset.Changed += m_OnAssetChangedHandler ??= OnAssetChanged;
            m_SubscribedDefinitionAsset = m_DefinitionAsset;
        }

        void UnsubscribeAssets()
        {
            if (m_SubscribedDefinitionAsset == null) return;
            m_SubscribedDefinitionAsset.Changed -= m_OnAssetChangedHandler;
            m_SubscribedDefinitionAsset = null;
        }

        void OnAssetChanged()
        {
            ApplyDefinition();
        }

        void PhysicsCallbacks.ITransformChangedCallback.OnTransformChanged(PhysicsEvents.TransformChangeEvent transformChangeEvent)
        {
            // Ignored while the component is disabled or has no body.
            if (!isActiveAndEnabled || !m_Body.isValid)
                return;

            // A change whose reason bits have nothing in common with the mask gives 0 here and
            // leaves the body where it is.
            if ((transformChangeEvent.changeReason & m_TransformChangeReasons) == 0)
                return;

            var world = m_Body.world;
            var transformPlane = world.transformPlane;
            var transformPlaneCustom = world.transformPlaneCustom;

            // Uses the same projection as SeedPose, so a moved object keeps its body on the
            // world's transform plane.
            m_Body.transform = new PhysicsTransform
            {
                position = PhysicsMath.ToPosition2D(transform.position, transformPlane, in transformPlaneCustom),
                rotation = PhysicsRotate.FromRadians(PhysicsMath.ToRotation2D(transform.rotation, transformPlane, in transformPlaneCustom)),
            };
        }

        void PhysicsCallbacks.IBodyUpdateCallback.OnBodyUpdate2D(PhysicsEvents.BodyUpdateEvent bodyUpdateEvent)
        {
            var evt = new PhysicsPoseCallbacks.BodyUpdateEvent(this, bodyUpdateEvent);
            // With Pose, the wrapped event reaches the target only if it implements
            // PhysicsPoseCallbacks.IBodyUpdateCallback and is dropped otherwise. Every other
            // source invokes the serialized onBodyUpdate event.
            if (callbackSource == CallbackSourceType.Pose)
            {
                if (dispatchTarget is PhysicsPoseCallbacks.IBodyUpdateCallback target)
                {
                    target.OnBodyUpdate2D(evt);
                }
            }
            else
            {
                onBodyUpdate.Invoke(evt);
            }
        }

        // -- IPhysicsSelectable --

        public bool isSelected => false;

        void IPhysicsSelectable.Select()
        {
            // Toggles the body's selected drawing; without a body, selection has no effect.
            if (m_Body.isValid)
                m_Body.selectedDrawing = true;
        }

        void IPhysicsSelectable.Deselect()
        {
            if (m_Body.isValid)
                m_Body.selectedDrawing = false;
        }

        /// <summary>
        /// Unity stores these values as integers in serialized data, so renumbering them changes
        /// what saved components mean.
        /// </summary>
        public enum CallbackSourceType
        {
            Off = 0,
            Pose = 1,
            Bodies = 2,
            Events = 3,
        }
    }
}
