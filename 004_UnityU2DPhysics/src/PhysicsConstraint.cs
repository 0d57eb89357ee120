/*
 * Builds a joint between the bodies of two poses and keeps it in step as those bodies appear and
 * vanish. Apply resolves pose A, either the custom pose or the nearest pose in the parents, and
 * takes pose B as set. It subscribes to both poses' body events and calls Rebuild. Rebuild
 * destroys any old joint, checks for two distinct valid bodies in one world, asks the derived
 * class's BuildJoint for the joint, then stamps user data, callback target and owner. While
 * playing, derived types can cache auto-computed anchors per body pair and reuse them on later
 * builds. Threshold callbacks arrive through the interface and go to the callback target or a
 * UnityEvent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// The coding interface for a physics constraint component used in joints in the physics world.
    /// </summary>
    /// <remarks>
    /// A physics constraint is a component that builds and manages a physics joint in the physics world based on the data associated with the component.
    /// The <see cref="PhysicsConstraint.CallbackSourceType"/> defines if the callbacks via events or interface are to occur via <see cref="PhysicsConstraint"/> or <see cref="PhysicsJoint"/>.
    /// When using events, the <see cref="PhysicsCallbacks.IJointThresholdCallback"/> callback target is bypassed.
    /// </remarks>
    [ExecuteAlways]
    [DefaultExecutionOrder(PhysicsExecutionOrder.Constraint)]
    public abstract class PhysicsConstraint : MonoBehaviour, PhysicsCallbacks.IJointThresholdCallback, IPhysicsSelectable, IPhysicsRebuildable
    {
        /// <summary>
        /// Defines the relationship between the Joint assigned callbacks and the callback target.
        /// </summary>
        public enum CallbackSourceType
        {
            /// <summary>
            /// Callbacks are dropped before the callback target is reached.
            /// </summary>
            Off = 0,
            /// <summary>
            /// Callbacks through <see cref="PhysicsCallbacks"/> are routed to the physics component then its callback target.
            /// </summary>
            Constraint = 1,
            /// <summary>
            /// Callbacks through <see cref="PhysicsCallbacks"/> are routed directly to the callback target.
            /// </summary>
            Joints = 2,
            /// <summary>
            /// Callbacks through <see cref="UnityEvent"/> are sent based on the callback target existing or being empty.
            /// </summary>
            Events = 3
        }

        /// <summary>
        /// The pose of the constraint on body A.
        /// </summary>
        /// <seealso cref="PoseSource"/>
        public enum PoseSource
        {
            /// <summary>
            /// Use the <see cref="PhysicsPose"/> on or above this GameObject in the hierarchy.
            /// </summary>
            Auto = 0,
            /// <summary>
            /// Use the <see cref="PhysicsPose"/> set in <see cref="poseA"/>.
            /// </summary>
            Custom = 1
        }

        /// <summary>
        /// These match the names of the serialized inline definition and definition asset fields,
        /// m_Definition and m_DefinitionAsset, declared in the derived constraint classes.
        /// </summary>
        internal const string DefinitionFieldName = "m_Definition";
        internal const string DefinitionAssetFieldName = "m_DefinitionAsset";

        /// <summary>
        /// A private protected constructor limits subclasses to derived types in this same
        /// assembly, such as the distance and fixed constraints.
        /// </summary>
        private protected PhysicsConstraint()
        {
        }

        /// <summary>
        /// The source the constraint resolves the pose on body A of the constraint pair from.
        /// </summary>
        /// <seealso cref="poseA"/>
        /// <seealso cref="PoseSource"/>
        public PoseSource source { get => m_Source; set => m_Source = value; }
        [SerializeField]
        internal PoseSource m_Source;

        /// <summary>
        /// The pose of body A of the constraint pair.
        /// </summary>
        /// <remarks>
        /// This assigns the pose referenced to body A when the <see cref="source"/> is <see cref="PoseSource.Custom"/>.
        /// Don't use this feature at runtime on moving poses, as local anchors are fixed to the pose they're computed relative to
        /// and the constraint is rebuilt only when a pose is (re)assigned.
        /// </remarks>
        /// <seealso cref="PoseSource"/>
        /// <seealso cref="source"/>
        public PhysicsPose poseA { get => m_PoseA; set => m_PoseA = value; }
        /// <summary>
        /// In Auto mode ResolvePoseA writes the nearest parent pose it finds into this field, so it
        /// also holds the last auto-resolved pose and serves as the fallback when the search finds
        /// nothing.
        /// </summary>
        [SerializeField]
        internal PhysicsPose m_PoseA;

        /// <summary>
        /// The pose of body B of the constraint pair.
        /// </summary>
        /// <remarks>
        /// Don't use this feature at runtime on moving poses, as local anchors are fixed to the pose they're computed relative to
        /// and the constraint is rebuilt only when a pose is (re)assigned.
        /// </remarks>
        public PhysicsPose poseB { get => m_PoseB; set => m_PoseB = value; }
        [SerializeField]
        internal PhysicsPose m_PoseB;

        /// <summary>
        /// Copied onto the joint by both Rebuild and ApplyDefinition.
        /// </summary>
        internal PhysicsUserData userData { get => m_UserData; set => m_UserData = value; }
        [SerializeField]
        internal PhysicsUserData m_UserData;

        /// <summary>
        /// Defines the relationship between the Joint assigned callbacks and the callback target.
        /// </summary>
        public CallbackSourceType callbackSource { get => m_CallbackSource; set => m_CallbackSource = value; }
        /// <summary>
        /// With Off, resolvedCallbackTarget is null, so the joint is given no callback target at
        /// all.
        /// </summary>
        [SerializeField]
        internal CallbackSourceType m_CallbackSource = CallbackSourceType.Off;

        /// <summary>
        /// The callback target that receives selected physics callbacks from this component.
        /// </summary>
        public MonoBehaviour callbackTarget
        {
            get => m_CallbackTarget;
            set
            {
                // Only a non-null value is validated; assigning null clears the target whatever
                // callbackSource is.
                if (value != null)
                {
                    // Checks that callbackSource is Joints or Constraint, passing the field names
                    // and the allowed values to the guard, so set callbackSource before the
                    // target.
                    PhysicsSourceGuard.Require
                    (
                        (callbackSource is CallbackSourceType.Joints or CallbackSourceType.Constraint),
                        nameof(callbackTarget), nameof(callbackSource),
                        $"{nameof(CallbackSourceType.Joints)} or {nameof(CallbackSourceType.Constraint)}"
                    );
                    if (PhysicsCallbackTarget.IsPackageComponent(value))
                    {
                        throw new ArgumentException
                        (
                            $"Cannot set '{nameof(callbackTarget)}' to a {value.GetType().Name}: a physics component receives callbacks rather than handling them, so they would never reach your own code.",
                            nameof(value)
                        );
                    }
                }
                // Storing the field does not touch an existing joint. The new target reaches it
                // only on the next Rebuild or ApplyDefinition, through resolvedCallbackTarget.
                m_CallbackTarget = value;
            }
        }

        [SerializeField]
        internal MonoBehaviour m_CallbackTarget;

        /// <summary>
        /// Evaluated on every read rather than cached, so Constraint routing in OnJointThreshold2D
        /// always uses the current m_CallbackTarget.
        /// </summary>
        private MonoBehaviour dispatchTarget => PhysicsCallbackTarget.Dispatchable(m_CallbackTarget);

        private PhysicsJoint m_Joint;
        /// <summary>
        /// Key returned by SetOwner in Rebuild and passed back to Destroy; it is reset to 0
        /// together with the joint.
        /// </summary>
        private int m_OwnerKey;

        /// <summary>
        /// Poses picked by the last Apply; OnBodyDestroyed can null pose A while waiting for a
        /// replacement.
        /// </summary>
        private PhysicsPose m_ResolvedPoseA;
        private PhysicsPose m_ResolvedPoseB;

        /// <summary>
        /// These are the poses whose body events are actually subscribed. They are kept apart from
        /// the resolved poses, so unsubscribing reaches the same objects even after the resolved
        /// values change.
        /// </summary>
        private PhysicsPose m_SubscribedPoseA;
        private PhysicsPose m_SubscribedPoseB;

        /// <summary>
        /// The asset whose Changed event is subscribed. Unsubscribing uses it even if
        /// definitionAsset was reassigned in between.
        /// </summary>
        private PhysicsAssetBase m_SubscribedDefinitionAsset;

        /// <summary>
        /// Each handler is created on first use with ??= and reused for every later += and -=, so
        /// repeated subscriptions don't allocate new delegates.
        /// </summary>
        private Action<PhysicsPose> m_OnAnyPoseCreatedHandler;
        private Action<PhysicsPose> m_OnBodyCreatedHandler;
        private Action<PhysicsPose> m_OnBodyDestroyedHandler;
        private Action m_OnAssetChangedHandler;

        /// <summary>
        /// A play-mode cache of anchors computed by a joint, valid only while m_HasResolvedAnchors
        /// is set and only for the exact body pair stored beside them.
        /// </summary>
        private PhysicsTransform m_ResolvedAnchorA;
        private PhysicsTransform m_ResolvedAnchorB;
        private PhysicsBody m_ResolvedAnchorBodyA;
        private PhysicsBody m_ResolvedAnchorBodyB;
        private bool m_HasResolvedAnchors;
        /// <summary>
        /// Tracks whether this component is subscribed to the global PhysicsPose.PoseCreated event;
        /// SetWaitingForPose keeps the flag and the subscription in step.
        /// </summary>
        private bool m_WaitingForPose;

        /// <summary>
        /// The submitted joint in the physics world.
        /// </summary>
        public PhysicsJoint joint => m_Joint;

        /// <summary>
        /// Whether the constraint has a joint in the physics world.
        /// </summary>
        public bool hasJoint => m_Joint.isValid;

        /// <summary>
        /// The resolved pose referenced to body A of the constraint pair after deriving from the <see cref="source"/>.
        /// </summary>
        public PhysicsPose resolvedPoseA => m_ResolvedPoseA;

        /// <summary>
        /// The resolved pose referenced to body B of the constraint pair after deriving from the <see cref="source"/>.
        /// </summary>
        public PhysicsPose resolvedPoseB => m_ResolvedPoseB;

        /// <summary>
        /// Triggered when a joint is created in the physics world.
        /// </summary>
        /// <seealso cref="JointDestroyed"/>
        public event Action<PhysicsConstraint> JointCreated;

        /// <summary>
        /// Triggered when a joint is destroyed in the physics world.
        /// </summary>
        /// <seealso cref="JointCreated"/>
        public event Action<PhysicsConstraint> JointDestroyed;

        /// <summary>
        /// The definition asset referenced by the constraint, if any.
        /// Override to expose a typed value accessor.
        /// </summary>
        internal protected virtual PhysicsAssetBase definitionAssetBase => null;

        /// <summary>
        /// Optional method to build the derived joint from the constraint component.
        /// </summary>
        /// <param name="bodyA">The body added to the physics world.</param>
        /// <param name="bodyB">The body added to the physics world.</param>
        private protected virtual PhysicsJoint BuildJoint(PhysicsBody bodyA, PhysicsBody bodyB) => default;

        /// <summary>
        /// Optional method to apply definition data to the derived joint during builds.
        /// </summary>
        private protected virtual void ApplyDefinitionToJoint() { }

        /// <summary>
        /// Whether this constraint type exposes the shared local anchor fields.
        /// </summary>
        public virtual bool hasAnchors => true;

        internal bool hasDefinitionAsset => definitionAssetBase != null;

        /// <summary>
        /// In the base, the anchors read as default and ignore writes; derived types override them
        /// to read and write their definition.
        /// </summary>
        internal virtual PhysicsTransform localAnchorA
        {
            get => default;
            set { }
        }

        internal virtual PhysicsTransform localAnchorB
        {
            get => default;
            set { }
        }

        /// <summary>
        /// All three report false in the base. ConfigureAutoAnchors and ConfigureAutoAxis then
        /// leave the anchors untouched and clear the resolve flags.
        /// </summary>
        internal virtual bool autoAnchorA => false;
        internal virtual bool autoAnchorB => false;
        internal virtual bool autoAxis => false;

        /// <summary>
        /// Reapplies resolved settings to the backing physics joint without rebuilding it.
        /// </summary>
        /// <remarks>
        /// Preserves runtime state (angles, spring limits, intermediate properties) while updating
        /// body assignment, anchors, flags, and callback target. No-ops if no joint exists; use
        /// <see cref="Apply"/> to rebuild from scratch.
        /// </remarks>
        public void ApplyDefinition()
        {
            // With no joint there is nothing to update, and nothing is built here.
            if (!m_Joint.isValid)
            {
                return;
            }

            // The derived type pushes its resolved definition first. User data and callback target
            // are then reapplied on top, and the bodies are woken so sleeping bodies react to the
            // new settings.
            ApplyDefinitionToJoint();
            m_Joint.userData = userData;
            m_Joint.callbackTarget = resolvedCallbackTarget;
            m_Joint.WakeBodies();
        }

        /// <summary>
        /// Off gives the joint no target. Joints hands it the user's target directly, bypassing
        /// this component. Constraint and Events point the joint at this component, whose
        /// OnJointThreshold2D then routes the event.
        /// </summary>
        private object resolvedCallbackTarget => callbackSource switch
        {
            CallbackSourceType.Off => null,
            CallbackSourceType.Joints => dispatchTarget,
            _ => this
        };

        /// <summary>
        /// Resolves which anchors the derived constraint type needs to compute from the pose pair.
        /// </summary>
        private protected void ConfigureAutoAnchors
        (
            PhysicsBody bodyA,
            PhysicsBody bodyB,
            ref PhysicsTransform anchorA,
            ref PhysicsTransform anchorB,
            out bool resolveAutoAnchorA,
            out bool resolveAutoAnchorB
        )
        {
            // Edit mode: Rebuild writes resolved anchors back to the inspector and leaves computation to Start,
            // so nothing new can be computed. Keep the existing joint anchors and preserve the flags.
            if (!Application.isPlaying)
            {
                // Rebuild destroys the joint before BuildJoint runs, so in edit mode only
                // ApplyDefinition reaches here with a live joint, and it copies that joint's
                // anchors for the auto sides.
                if (m_Joint.isValid)
                {
                    if (autoAnchorA)
                    {
                        anchorA = m_Joint.localAnchorA;
                    }
                    if (autoAnchorB)
                    {
                        anchorB = m_Joint.localAnchorB;
                    }
                }
                // The auto flags pass through unchanged, so the new joint computes the auto
                // anchors itself.
                resolveAutoAnchorA = autoAnchorA;
                resolveAutoAnchorB = autoAnchorB;
                return;
            }

            // Cache hit: anchors computed earlier this session for the same two bodies are reused.
            // For example, if autoAnchorA is true and the first build on bodies A and B computed
            // anchor P, the next rebuild on A and B gets P with the flag cleared, so the joint
            // doesn't recompute it.
            if (m_HasResolvedAnchors && m_ResolvedAnchorBodyA == bodyA && m_ResolvedAnchorBodyB == bodyB)
            {
                if (autoAnchorA)
                {
                    anchorA = m_ResolvedAnchorA;
                }
                if (autoAnchorB)
                {
                    anchorB = m_ResolvedAnchorB;
                }
                // Clearing both flags tells the joint to use the given anchors as they are.
                resolveAutoAnchorA = false;
                resolveAutoAnchorB = false;
                return;
            }
            // A different body pair or an empty cache passes the requested flags through, so the
            // joint computes fresh anchors.
            resolveAutoAnchorA = autoAnchorA;
            resolveAutoAnchorB = autoAnchorB;
        }

        /// <summary>
        /// Resolves whether the derived constraint computes its rotation axis from the pose pair.
        /// Call after <see cref="ConfigureAutoAnchors"/> to preserve its resolve decision.
        /// </summary>
        private protected void ConfigureAutoAxis(PhysicsBody bodyA, PhysicsBody bodyB, bool alignsFrameB, ref PhysicsTransform anchorA, ref PhysicsTransform anchorB, out bool resolveAutoAxis)
        {
            // Without autoAxis the anchor rotations are left as given.
            if (!autoAxis)
            {
                resolveAutoAxis = false;
                return;
            }

            // Edit mode: Rebuild writes resolved anchors back to the inspector and leaves computation to Start,
            // so nothing new can be computed. Keep the existing joint axis and preserve the autoAxis flag.
            if (!Application.isPlaying)
            {
                if (m_Joint.isValid)
                {
                    // Only the rotations are copied here; positions stay as ConfigureAutoAnchors
                    // set them. alignsFrameB decides whether frame B's rotation follows as well.
                    anchorA.rotation = m_Joint.localAnchorA.rotation;
                    if (alignsFrameB)
                    {
                        anchorB.rotation = m_Joint.localAnchorB.rotation;
                    }
                }
                // Kept true so the joint computes the axis in edit mode.
                resolveAutoAxis = true;
                return;
            }

            // Reuses the rotations captured with the anchors for this same body pair, so the axis
            // stays fixed across rebuilds on the same bodies.
            if (m_HasResolvedAnchors && m_ResolvedAnchorBodyA == bodyA && m_ResolvedAnchorBodyB == bodyB)
            {
                anchorA.rotation = m_ResolvedAnchorA.rotation;
                if (alignsFrameB)
                {
                    anchorB.rotation = m_ResolvedAnchorB.rotation;
                }
                resolveAutoAxis = false;
                return;
            }
            resolveAutoAxis = true;
        }

        /// <summary>
        /// Captures anchors the derived constraint type computed this play session, keyed by the pose pair they were computed for.
        /// </summary>
        /// <remarks>
        /// Editor mode doesn't capture: Rebuild already writes auto-computed anchors back to the inspector.
        /// </remarks>
        private protected void CaptureResolvedAnchors(PhysicsBody bodyA, PhysicsBody bodyB, PhysicsTransform resolvedAnchorA, PhysicsTransform resolvedAnchorB)
        {
            // Outside play mode the cache is never filled, so the Configure methods never take
            // their cache branch there.
            if (!Application.isPlaying)
            {
                return;
            }

            // The anchors are stored together with the body pair, which the Configure methods
            // compare before reusing them.
            m_ResolvedAnchorA = resolvedAnchorA;
            m_ResolvedAnchorB = resolvedAnchorB;
            m_ResolvedAnchorBodyA = bodyA;
            m_ResolvedAnchorBodyB = bodyB;
            m_HasResolvedAnchors = true;
        }

        private void OnEnable()
        {
            // The asset is subscribed before Apply so the first build already has it tracked.
            SubscribeAssets();
            Apply();
        }

        /// <summary>
        /// The joint is destroyed first, so JointDestroyed listeners see it while it is still
        /// valid. All subscriptions, including the global pose-created one, are then dropped.
        /// </summary>
        private void OnDisable()
        {
            DestroyJoint();
            UnsubscribeAssets();
            UnsubscribePoses();
            SetWaitingForPose(false);
        }

        /// <summary>
        /// Rebuild the component without resetting fields. Part of the physics rebuild hook used during Undo.
        /// </summary>
        void IPhysicsRebuildable.RebuildAfterUndo()
        {
            // Inactive components are skipped; OnEnable performs the same setup once they are
            // enabled.
            if (!isActiveAndEnabled)
            {
                return;
            }
            // Clearing the pose subscriptions makes Apply's comparison see a change, so it
            // resubscribes to whatever poses the undo restored, and the asset is resubscribed the
            // same way.
            UnsubscribeAssets();
            UnsubscribePoses();
            DestroyJoint();
            SubscribeAssets();
            Apply();
        }

        private void Reset()
        {
            // Seed the first assignment from the hierarchy.
            if (poseA == null)
            {
                // Called by the editor when the component is added or reset.
                poseA = GetComponentInParent<PhysicsPose>();
            }
            // The defaults hook is optional and is skipped when nothing has registered it.
            PhysicsComponentDefaultsHook.apply?.Invoke(this);
        }

        /// <summary>
        /// Resolves the pose pair and (re)builds the joint from the derived constraint component state.
        /// </summary>
        /// <remarks>
        /// Tied to the <see cref="PhysicsPose"/> creating bodies pairing with the specific expected pair of poses.
        /// Rebuilds the joint when the resolved poses change, and retries as new poses appear in order resolve a pose assigned to life.
        /// </remarks>
        public void Apply()
        {
            var a = ResolvePoseA();
            var b = poseB;
            m_ResolvedPoseA = a;
            m_ResolvedPoseB = b;
            // The poses are resubscribed only when the pair differs from what is currently
            // subscribed, so repeated Apply calls don't stack handlers.
            if (m_SubscribedPoseA != a || m_SubscribedPoseB != b)
            {
                UnsubscribePoses();
                SubscribePoses();
            }
            // Only Auto with no pose found waits for new poses. Custom with a null pose stays
            // dormant without listening.
            SetWaitingForPose(source == PoseSource.Auto && a == null);
            // Rebuild runs on every Apply, even when the pose pair is unchanged, so the joint
            // always reflects current settings.
            Rebuild();
        }

        private PhysicsPose ResolvePoseA()
        {
            // Custom reference pose regardless of hierarchy position. Null means no reference; the constraint stays dormant without warnings.
            if (source == PoseSource.Custom)
            {
                return poseA;
            }

            // Pick the nearest PhysicsPose above this GameObject in the hierarchy (same GameObject first).
            var pose = GetComponentInParent<PhysicsPose>(true);
            // GetComponentInParent is called with true, so inactive poses count too. A found pose
            // is saved into poseA, which also changes the serialized field.
            if (pose != null)
            {
                poseA = pose;
            }

            // If the search finds nothing, the previously saved poseA is returned.
            return (pose != null) ? pose : poseA;
        }

        private void SetWaitingForPose(bool waiting)
        {
            // Setting the same state again does nothing, which prevents subscribing to the event
            // twice.
            if (waiting == m_WaitingForPose)
            {
                return;
            }

            if (waiting)
            {
                // PoseCreated is accessed on the type, so any pose created anywhere triggers
                // OnAnyPoseCreated. Unsubscribing in OnDisable keeps that event from holding on to
                // this component.
                PhysicsPose.PoseCreated += m_OnAnyPoseCreatedHandler ??= new Action<PhysicsPose>(OnAnyPoseCreated);
            }
            else
            {
                PhysicsPose.PoseCreated -= m_OnAnyPoseCreatedHandler;
            }
            m_WaitingForPose = waiting;
        }

        private void OnAnyPoseCreated(PhysicsPose createdPose)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // late event after destruction is ignored.
            if (this == null)
            {
                return;
            }
            // The created pose is not used directly. Apply searches the hierarchy again and stops
            // waiting once a pose A is found.
            Apply();
        }

        private void Rebuild()
        {
            // The old joint goes first, so every early return below leaves no joint behind.
            DestroyJoint();

            if (!TryResolveBodies(out var bodyA, out var bodyB))
            {
                return;
            }

            // The base BuildJoint returns an invalid default joint, which makes the check below
            // return without a joint.
            m_Joint = BuildJoint(bodyA, bodyB);
            if (!m_Joint.isValid)
            {
                return;
            }

            // Ownership and data are set before JointCreated fires, so listeners see a fully
            // configured joint.
            m_Joint.userData = userData;
            m_Joint.callbackTarget = resolvedCallbackTarget;
            m_OwnerKey = m_Joint.SetOwner(this);
            JointCreated?.Invoke(this);
        }

        /// <summary>
        /// Each check in turn can fail the pair. For example, two different poses whose body
        /// properties return the same body pass the pose checks and fail the body comparison.
        /// </summary>
        private bool TryResolveBodies(out PhysicsBody bodyA, out PhysicsBody bodyB)
        {
            bodyA = default;
            bodyB = default;

            if (m_ResolvedPoseA == null || m_ResolvedPoseB == null)
            {
                return false;
            }

            // A joint requires two distinct bodies; the same pose resolves to the same body.
            if (m_ResolvedPoseA == m_ResolvedPoseB)
            {
                return false;
            }

            bodyA = m_ResolvedPoseA.body;
            bodyB = m_ResolvedPoseB.body;

            // One of the poses has no body yet.
            if (!bodyA.isValid || !bodyB.isValid)
            {
                return false;
            }

            // Both poses resolve to the same body.
            if (bodyA == bodyB)
            {
                return false;
            }
            
            // Bodies exist in different worlds.
            if (bodyA.world != bodyB.world)
            {
                return false;
            }
            return true;
        }

        private void DestroyJoint()
        {
            if (!m_Joint.isValid)
            {
                return;
            }
            // The event fires before Destroy, so listeners can still read the joint through this
            // component.
            JointDestroyed?.Invoke(this);
            m_Joint.Destroy(m_OwnerKey);
            m_Joint = default;
            m_OwnerKey = 0;
        }

        /// <summary>
        /// True when Auto mode found no pose A.
        /// </summary>
        internal bool needsPoseOnThisGameObject => m_ResolvedPoseA == null && source == PoseSource.Auto;

        private void SubscribePoses()
        {
            if (m_ResolvedPoseA != null)
            {
                m_ResolvedPoseA.BodyCreated += m_OnBodyCreatedHandler ??= new Action<PhysicsPose>(OnBodyCreated);
                m_ResolvedPoseA.BodyDestroyed += m_OnBodyDestroyedHandler ??= new Action<PhysicsPose>(OnBodyDestroyed);
                m_SubscribedPoseA = m_ResolvedPoseA;
            }

            // When B is the same pose as A, it is not subscribed a second time, which would make
            // each body event fire twice.
            if (m_ResolvedPoseB != null && m_ResolvedPoseB != m_ResolvedPoseA)
            {
                m_ResolvedPoseB.BodyCreated += m_OnBodyCreatedHandler ??= new Action<PhysicsPose>(OnBodyCreated);
                m_ResolvedPoseB.BodyDestroyed += m_OnBodyDestroyedHandler ??= new Action<PhysicsPose>(OnBodyDestroyed);
                m_SubscribedPoseB = m_ResolvedPoseB;
            }
        }

        private void UnsubscribePoses()
        {
            if (m_SubscribedPoseA != null)
            {
                m_SubscribedPoseA.BodyCreated -= m_OnBodyCreatedHandler;
                m_SubscribedPoseA.BodyDestroyed -= m_OnBodyDestroyedHandler;
                m_SubscribedPoseA = null;
            }

            if (m_SubscribedPoseB != null)
            {
                m_SubscribedPoseB.BodyCreated -= m_OnBodyCreatedHandler;
                m_SubscribedPoseB.BodyDestroyed -= m_OnBodyDestroyedHandler;
                m_SubscribedPoseB = null;
            }
        }

        private void OnBodyCreated(PhysicsPose pose)
        {
            // The pose may outlive the constraint (post-mortem teardown after the owner is destroyed).
            if (this == null)
            {
                return;
            }
            // The pose pair is unchanged, so only the joint is rebuilt and Apply is not run again.
            Rebuild();
        }

        private void OnBodyDestroyed(PhysicsPose pose)
        {
            // The pose may outlive the constraint (post-mortem teardown after the owner is destroyed).
            if (this == null)
            {
                return;
            }

            // The joint is removed because one of its bodies is gone.
            DestroyJoint();

            // The body of the auto-resolved pose went away. Drop the stale handles and wait for a fresh pose to appear.
            if (source == PoseSource.Auto && pose == m_ResolvedPoseA)
            {
                // Only drop the pose once it is really gone; an enabled pose recreates its body.
                if (pose == null || !pose.isActiveAndEnabled)
                {
                    // Only pose A's handlers are removed. Pose B stays subscribed, so a recreated
                    // body B still triggers Rebuild.
                    if (m_SubscribedPoseA != null)
                    {
                        m_SubscribedPoseA.BodyCreated -= m_OnBodyCreatedHandler;
                        m_SubscribedPoseA.BodyDestroyed -= m_OnBodyDestroyedHandler;
                        m_SubscribedPoseA = null;
                    }
                    m_ResolvedPoseA = null;
                    // Starts listening for new poses so a replacement pose A can be picked up by
                    // Apply.
                    SetWaitingForPose(true);
                }
            }
        }

        private void SubscribeAssets()
        {
            var def = definitionAssetBase;
            if (def != null)
            {
                // The subscribed asset is remembered so UnsubscribeAssets detaches from that same
                // asset.
                def.Changed += m_OnAssetChangedHandler ??= new Action(OnAssetChanged);
                m_SubscribedDefinitionAsset = def;
            }
        }

        private void UnsubscribeAssets()
        {
            if (m_SubscribedDefinitionAsset != null)
            {
                m_SubscribedDefinitionAsset.Changed -= m_OnAssetChangedHandler;
                m_SubscribedDefinitionAsset = null;
            }
        }

        private void OnAssetChanged()
        {
            ApplyDefinition();
        }

        void PhysicsCallbacks.IJointThresholdCallback.OnJointThreshold2D(PhysicsEvents.JointThresholdEvent thresholdEvent)
        {
            // The joint's event is wrapped together with this constraint so receivers know which
            // component it came from.
            var constraintEvent = new PhysicsConstraintCallbacks.JointThresholdEvent(this, thresholdEvent);
            // This method runs only when the joint's callback target is this component, which
            // resolvedCallbackTarget sets for Constraint and Events.
            if (callbackSource == CallbackSourceType.Constraint)
            {
                // A target that does not implement the constraint-level interface receives
                // nothing.
                if (dispatchTarget is PhysicsConstraintCallbacks.IJointThresholdCallback target)
                {
                    target.OnJointThreshold2D(constraintEvent);
                }
                return;
            }
            // Any source other than Constraint sends the wrapped event to the serialized
            // UnityEvent listeners.
            onJointThreshold.Invoke(constraintEvent);
        }

        /// <summary>
        /// A concrete Serializable subclass lets the generic UnityEvent be saved with the component
        /// and edited in the inspector.
        /// </summary>
        [Serializable]
        internal sealed class JointThresholdUnityEvent : UnityEvent<PhysicsConstraintCallbacks.JointThresholdEvent> { }

        [SerializeField]
        internal JointThresholdUnityEvent onJointThreshold = new JointThresholdUnityEvent();

        /// <summary>
        /// Whether this physics component object is "selected" according to the editor.
        /// </summary>
        /// <seealso cref="IPhysicsSelectable.isSelected"/>
        public bool isSelected => false;

        void IPhysicsSelectable.Select()
        {
            // With no joint there is nothing to highlight, so selection changes are ignored.
            if (m_Joint.isValid)
            {
                m_Joint.selectedDrawing = true;
            }
        }

        void IPhysicsSelectable.Deselect()
        {
            if (m_Joint.isValid)
            {
                m_Joint.selectedDrawing = false;
            }
        }

        /// <summary>
        /// The string version of the physics constraint component.
        /// </summary>
        /// <returns>A string that represents the physics constraint based on the backing joint's status.</returns>
        public override string ToString() => m_Joint.ToString();
    }
}
