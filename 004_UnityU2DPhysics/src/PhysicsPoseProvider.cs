/*
 * Base for components that build physics on another component's body. It resolves a PhysicsPose:
 * the assigned one for Custom, or for Auto the nearest one on its own or a parent object, falling
 * back to the assigned one. It listens to that pose's BodyCreated and BodyDestroyed, and Rebuild
 * calls OnCreatePhysics with the pose's body whenever that body is valid. When Auto finds no pose,
 * it listens to PoseCreated and retries through Apply. m_BuiltBody lets Apply skip needless
 * rebuilds, and each handler is cached so unsubscribing removes the same delegate.
 */
using System;
using UnityEngine;

namespace Unity.U2D.Physics
{
    [ExecuteAlways]
    public abstract class PhysicsPoseProvider : MonoBehaviour, IPhysicsRebuildable
    {
        /// <summary>
        /// Pose whose events currently hold this component's handlers. It is kept separately so the
        /// handlers are removed from that pose even after m_ResolvedPose changes.
        /// </summary>
        PhysicsPose m_SubscribedPose;
        PhysicsPose m_ResolvedPose;
        /// <summary>
        /// Body that OnCreatePhysics last received; cleared whenever physics is destroyed.
        /// </summary>
        PhysicsBody m_BuiltBody;
        /// <summary>
        /// True while a deferred rebuild is subscribed to PostSimulate, so repeated requests in one
        /// step add only one subscription.
        /// </summary>
        bool m_RebuildPending;
        PhysicsEvents.PostSimulateEventHandler m_OnPostSimulateRebuildHandler;
        Action<PhysicsPose> m_OnAnyPoseCreatedHandler;
        Action<PhysicsPose> m_OnBodyCreatedHandler;
        Action<PhysicsPose> m_OnBodyDestroyedHandler;
        /// <summary>
        /// Whether OnAnyPoseCreated is in PoseCreated. SetWaitingForPose compares against it so the
        /// handler is never added twice.
        /// </summary>
        bool m_WaitingForPose;

        [SerializeField] internal PoseSource m_Source = PoseSource.Auto;
        [SerializeField] internal PhysicsPose m_Pose;

        public PoseSource source
        {
            get => m_Source;
            set => m_Source = value;
        }

        public PhysicsPose pose
        {
            get => m_Pose;
            set => m_Pose = value;
        }

        public PhysicsPose resolvedPose => m_ResolvedPose;

        protected PhysicsBody anchorBody => m_ResolvedPose != null ? m_ResolvedPose.body : default;

        protected virtual void OnProviderEnable()
        {
        }

        protected virtual void OnProviderDisable()
        {
        }

        protected virtual void OnProviderEnableComplete()
        {
        }

        protected virtual void OnBeforeCreatePhysics()
        {
        }

        protected virtual void OnAfterDestroyPhysics()
        {
        }

        protected virtual bool NeedsUndoRebuild() => true;

        protected internal virtual string propertiesSectionTitle => "Properties";

        protected virtual void OnProviderReset() { }

        protected abstract void OnCreatePhysics(PhysicsBody resolvedBody);
        protected abstract void OnDestroyPhysics();

        void Reset()
        {
            if (pose == null)
            {
                // Fills an empty pose field from the nearest active PhysicsPose on this object or
                // its parents.
                pose = GetComponentInParent<PhysicsPose>();
            }
            OnProviderReset();
            PhysicsComponentDefaultsHook.apply?.Invoke(this);
            ResolveAndSubscribePose();
            Rebuild();
        }

        void OnEnable()
        {
            m_OnAnyPoseCreatedHandler ??= OnAnyPoseCreated;

            OnProviderEnable();
            // Subclass hooks run before the pose is resolved and built, and
            // OnProviderEnableComplete runs after the first build.
            OnBeforeCreatePhysics();
            ResolveAndSubscribePose();
            Rebuild();
            OnProviderEnableComplete();
        }

        void OnDisable()
        {
            // Any pending deferred rebuild is cancelled first so it cannot rebuild a disabled
            // component. Physics is destroyed before the pose handlers are removed.
            UnsubscribePostSimulate();
            DestroyPhysicsInternal();
            UnsubscribePose();
            SetWaitingForPose(false);
            OnAfterDestroyPhysics();

            OnProviderDisable();
        }

        void IPhysicsRebuildable.RebuildAfterUndo()
        {
            // Undo rebuilds only active components whose NeedsUndoRebuild agrees; the base version
            // always returns true.
            if (!isActiveAndEnabled || !NeedsUndoRebuild())
            {
                return;
            }
            // Full teardown and setup in the same order as OnDisable and OnEnable, without the
            // provider enable and disable hooks.
            DestroyPhysicsInternal();
            UnsubscribePose();
            OnAfterDestroyPhysics();
            OnBeforeCreatePhysics();
            ResolveAndSubscribePose();
            Rebuild();
        }

        public void Apply()
        {
            ResolveAndSubscribePose();
            var currentAnchor = anchorBody;
            // Rebuilds only when nothing is built or the pose's body handle changed. For example,
            // after the pose recreates its body, anchorBody no longer equals m_BuiltBody, so
            // physics is rebuilt on the new body.
            if (!m_BuiltBody.isValid || m_BuiltBody != currentAnchor)
            {
                Rebuild();
            }
        }


        void ResolveAndSubscribePose()
        {
            var resolved = ResolvePose();
            m_ResolvedPose = resolved;
            // Handlers move only when the resolved pose changes, so repeated calls do not stack
            // subscriptions.
            if (m_SubscribedPose != resolved)
            {
                UnsubscribePose();
                SubscribePose();
            }
            // Waiting happens only for Auto with nothing found. Custom with no pose stays idle
            // until its field is set and Apply runs.
            SetWaitingForPose(source == PoseSource.Auto && resolved == null);
        }

        void SetWaitingForPose(bool waiting)
        {
            if (waiting == m_WaitingForPose)
            {
                return;
            }
            if (waiting)
            {
                PhysicsPose.PoseCreated += (m_OnAnyPoseCreatedHandler ??= OnAnyPoseCreated);
            }
            else
            {
                PhysicsPose.PoseCreated -= m_OnAnyPoseCreatedHandler;
            }
            m_WaitingForPose = waiting;
        }

        void OnAnyPoseCreated(PhysicsPose createdPose)
        {
            // Unity's overloaded == reports a destroyed component as null; such a component does
            // nothing.
            if (this == null)
            {
                return;
            }
            // Which pose was created is not checked. Apply resolves again, rebuilds only if a
            // usable body turns up, and keeps waiting if none is found.
            Apply();
        }

        PhysicsPose ResolvePose()
        {
            if (source == PoseSource.Custom)
            {
                return pose;
            }

            // Searches this object and its parents, including inactive ones. A found pose is
            // written back to the pose field, where it remains the fallback if the search later
            // finds nothing.
            var auto = GetComponentInParent<PhysicsPose>(true);
            if (auto != null)
            {
                pose = auto;
            }
            return auto != null ? auto : pose;
        }

        protected void Rebuild()
        {
            // Always tears down first, so Rebuild also clears physics when no valid body is
            // available.
            DestroyPhysicsInternal();
            var anchor = anchorBody;
            if (m_ResolvedPose == null || !anchor.isValid)
                return;

            // OnCreatePhysics only ever receives a valid body; m_BuiltBody is set after it
            // returns.
            OnCreatePhysics(anchor);
            m_BuiltBody = anchor;
        }

        void DestroyPhysicsInternal()
        {
            // Called even when nothing was built, so OnDestroyPhysics overrides must cope with
            // having nothing to destroy.
            OnDestroyPhysics();
            m_BuiltBody = default;
        }

        protected void RequestRebuild()
        {
            // Outside play the rebuild is immediate. In play it waits for the next PostSimulate,
            // and any further requests before then merge into that one.
            if (!Application.isPlaying)
            {
                Rebuild();
                return;
            }
            if (m_RebuildPending)
                return;
            m_RebuildPending = true;
            PhysicsEvents.PostSimulate += (m_OnPostSimulateRebuildHandler ??= OnPostSimulateRebuild);
        }

        void OnPostSimulateRebuild(PhysicsWorld world, float deltaTime)
        {
            // Unsubscribes first so the deferred rebuild runs once, then skips destroyed or
            // disabled components.
            UnsubscribePostSimulate();
            if (this == null || !isActiveAndEnabled)
                return;

            Rebuild();
        }

        void UnsubscribePostSimulate()
        {
            if (!m_RebuildPending)
                return;
            PhysicsEvents.PostSimulate -= m_OnPostSimulateRebuildHandler;
            m_RebuildPending = false;
        }

        void SubscribePose()
        {
            if (m_ResolvedPose == null)
            {
                return;
            }

            m_ResolvedPose.BodyCreated += (m_OnBodyCreatedHandler ??= OnBodyCreated);
            m_ResolvedPose.BodyDestroyed += (m_OnBodyDestroyedHandler ??= OnBodyDestroyed);
            m_SubscribedPose = m_ResolvedPose;
        }

        void UnsubscribePose()
        {
            if (m_SubscribedPose == null)
            {
                return;
            }

            m_SubscribedPose.BodyCreated -= m_OnBodyCreatedHandler;
            m_SubscribedPose.BodyDestroyed -= m_OnBodyDestroyedHandler;
            m_SubscribedPose = null;
        }

        void OnBodyCreated(PhysicsPose createdPose)
        {
            if (this == null)
            {
                return;
            }

            Rebuild();
        }

        void OnBodyDestroyed(PhysicsPose destroyedPose)
        {
            if (this == null)
            {
                return;
            }

            DestroyPhysicsInternal();
            // Physics built on the destroyed body is always torn down. The pose is dropped only
            // for Auto, only if it was the resolved one, and only if it is now destroyed or
            // disabled; the provider then waits for another pose. An enabled pose is kept, so its
            // next BodyCreated rebuilds here.
            if (source == PoseSource.Auto && destroyedPose == m_ResolvedPose)
            {
                if (destroyedPose == null || !destroyedPose.isActiveAndEnabled)
                {
                    UnsubscribePose();
                    m_ResolvedPose = null;
                    SetWaitingForPose(true);
                }
            }
        }

        /// <summary>
        /// Auto searches the hierarchy and updates the pose field; Custom uses the field as set.
        /// </summary>
        public enum PoseSource
        {
            Auto,
            Custom,
        }
    }
}
