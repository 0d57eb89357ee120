/*
 * Generates and owns the native physics shapes for a component whose geometry comes from a derived
 * class, and routes native contact and trigger events up to area level. Enabling the provider
 * allocates a persistent shape list and registers for transform changes. Creating physics
 * subscribes to the referenced assets and maps this transform into the pose's body frame in the
 * world's transform plane. It then calls GenerateShapes and stamps user data, callback target, one
 * shared group and an owner key onto every shape before refreshing body mass. Native events reach
 * the explicit interface handlers, which resolve owning areas through shape owners and forward
 * them to a target implementing the area callback interfaces or to serialized Unity events. Scale,
 * custom-space or world changes notify the owning composite and can request a rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Callback interfaces and event data for contact and trigger events between <see cref="PhysicsArea"/>s.
    /// </summary>
    public readonly struct PhysicsAreaCallbacks
    {
        /// <summary>
        /// Callback interface for area-pair contact events.
        /// </summary>
        public interface IContactCallback
        {
            /// <summary>
            /// Called when two shapes begin contact. When <see cref="PhysicsArea.areasOnly"/> is
            /// <c>true</c> on the receiving area, only called when both shapes are owned by areas.
            /// </summary>
            void OnContactBegin2D(ContactBeginEvent beginEvent);

            /// <summary>
            /// Called when two shapes stop contacting. When <see cref="PhysicsArea.areasOnly"/> is
            /// <c>true</c> on the receiving area, only called when both shapes are owned by areas.
            /// </summary>
            void OnContactEnd2D(ContactEndEvent endEvent);
        }

        /// <summary>
        /// Callback interface for area-pair trigger events.
        /// </summary>
        public interface ITriggerCallback
        {
            /// <summary>
            /// Called when a trigger begins. When <see cref="PhysicsArea.areasOnly"/> is
            /// <c>true</c> on the receiving area, only called when both shapes are owned by areas.
            /// </summary>
            void OnTriggerBegin2D(TriggerBeginEvent beginEvent);

            /// <summary>
            /// Called when a trigger ends. When <see cref="PhysicsArea.areasOnly"/> is
            /// <c>true</c> on the receiving area, only called when both shapes are owned by areas.
            /// </summary>
            void OnTriggerEnd2D(TriggerEndEvent endEvent);
        }

        /// <summary>
        /// Contact begin data for two owning <see cref="PhysicsArea"/>s.
        /// </summary>
        public readonly struct ContactBeginEvent
        {
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.ContactBeginEvent.shapeA"/>.
            /// </summary>
            public PhysicsArea areaA { get; }
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.ContactBeginEvent.shapeB"/>.
            /// </summary>
            public PhysicsArea areaB { get; }
            /// <summary>
            /// Gets the underlying native contact-begin event.
            /// </summary>
            public PhysicsEvents.ContactBeginEvent beginEvent { get; }

            /// <summary>
            /// Built only by the area's contact-begin handler. Either area may be null when the
            /// receiving area has areasOnly off, because TryResolveAreas then accepts shapes that
            /// are invalid or have no owning area.
            /// </summary>
            internal ContactBeginEvent(PhysicsArea areaA, PhysicsArea areaB, PhysicsEvents.ContactBeginEvent beginEvent)
            {
                this.areaA = areaA;
                this.areaB = areaB;
                this.beginEvent = beginEvent;
            }
        }

        /// <summary>
        /// Contact end data for two owning <see cref="PhysicsArea"/>s.
        /// </summary>
        public readonly struct ContactEndEvent
        {
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.ContactEndEvent.shapeA"/>.
            /// </summary>
            public PhysicsArea areaA { get; }
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.ContactEndEvent.shapeB"/>.
            /// </summary>
            public PhysicsArea areaB { get; }
            /// <summary>
            /// Gets the underlying native contact-end event.
            /// </summary>
            public PhysicsEvents.ContactEndEvent endEvent { get; }

            /// <summary>
            /// Built only by the contact-end handler; as with the begin event, areaA or areaB is
            /// null when areasOnly is off and the matching shape has no owning area.
            /// </summary>
            internal ContactEndEvent(PhysicsArea areaA, PhysicsArea areaB, PhysicsEvents.ContactEndEvent endEvent)
            {
                this.areaA = areaA;
                this.areaB = areaB;
                this.endEvent = endEvent;
            }
        }

        /// <summary>
        /// Trigger begin data for two owning <see cref="PhysicsArea"/>s.
        /// </summary>
        public readonly struct TriggerBeginEvent
        {
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.TriggerBeginEvent.triggerShape"/>.
            /// </summary>
            public PhysicsArea triggerArea { get; }
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.TriggerBeginEvent.visitorShape"/>.
            /// </summary>
            public PhysicsArea visitorArea { get; }
            /// <summary>
            /// Gets the underlying native trigger-begin event.
            /// </summary>
            public PhysicsEvents.TriggerBeginEvent beginEvent { get; }

            /// <summary>
            /// Built by the trigger-begin handler from the trigger shape first and the visitor
            /// shape second. With areasOnly off, either area may be null.
            /// </summary>
            internal TriggerBeginEvent(PhysicsArea triggerArea, PhysicsArea visitorArea, PhysicsEvents.TriggerBeginEvent beginEvent)
            {
                this.triggerArea = triggerArea;
                this.visitorArea = visitorArea;
                this.beginEvent = beginEvent;
            }
        }

        /// <summary>
        /// Trigger end data for two owning <see cref="PhysicsArea"/>s.
        /// </summary>
        public readonly struct TriggerEndEvent
        {
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.TriggerEndEvent.triggerShape"/>.
            /// </summary>
            public PhysicsArea triggerArea { get; }
            /// <summary>
            /// Gets the area owning <see cref="PhysicsEvents.TriggerEndEvent.visitorShape"/>.
            /// </summary>
            public PhysicsArea visitorArea { get; }
            /// <summary>
            /// Gets the underlying native trigger-end event.
            /// </summary>
            public PhysicsEvents.TriggerEndEvent endEvent { get; }

            /// <summary>
            /// Built by the trigger-end handler in the same trigger-then-visitor order as the begin
            /// event. Either area may be null when areasOnly is off.
            /// </summary>
            internal TriggerEndEvent(PhysicsArea triggerArea, PhysicsArea visitorArea, PhysicsEvents.TriggerEndEvent endEvent)
            {
                this.triggerArea = triggerArea;
                this.visitorArea = visitorArea;
                this.endEvent = endEvent;
            }
        }
    }

    /// <summary>
    /// Shared base class for physics components that generate one or more native shapes.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(PhysicsExecutionOrder.Area)]
    public abstract class PhysicsArea : PhysicsPoseProvider, PhysicsCallbacks.ITransformChangedCallback, PhysicsCallbacks.IContactCallback, PhysicsCallbacks.ITriggerCallback, IPhysicsSelectable, IEnumerable<PhysicsShape>, IEnumerable
    {
        // Serialized field names of the geometry and geometry asset held by derived areas.
        internal const string GeometryFieldName = "m_Geometry";
        /// <summary>
        /// These strings must match the field names declared in derived areas, since the compiler
        /// does not check a string against a field name.
        /// </summary>
        internal const string GeometryAssetFieldName = "m_GeometryAsset";

        // Transform change reasons that require the area to react.
        private const PhysicsWorld.TransformChangeReason RebuildTransformReasons =
            PhysicsWorld.TransformChangeReason.Scale |
            PhysicsWorld.TransformChangeReason.CustomSpace |
            PhysicsWorld.TransformChangeReason.WorldChanged;

        /// <summary>
        /// Enumerates the kinds of source that can drive an area's native shape callbacks.
        /// </summary>
        public enum CallbackSourceType
        {
            /// <summary>Native shapes generate no callbacks.</summary>
            Off,
            /// <summary>The area receives events and forwards them to the callback target.</summary>
            Area,
            /// <summary>Dispatches events through each generated shape.</summary>
            Shapes,
            /// <summary>Dispatches events through Unity events.</summary>
            Events,
        }

        /// <summary>
        /// Serializable Unity event raised when two areas begin contact.
        /// </summary>
        [Serializable]
        internal sealed class ContactBeginUnityEvent : UnityEvent<PhysicsAreaCallbacks.ContactBeginEvent> { }

        /// <summary>
        /// Serializable Unity event raised when two areas stop contacting.
        /// </summary>
        [Serializable]
        internal sealed class ContactEndUnityEvent : UnityEvent<PhysicsAreaCallbacks.ContactEndEvent> { }

        /// <summary>
        /// Serializable Unity event raised when an area trigger begins.
        /// </summary>
        [Serializable]
        internal sealed class TriggerBeginUnityEvent : UnityEvent<PhysicsAreaCallbacks.TriggerBeginEvent> { }

        /// <summary>
        /// Serializable Unity event raised when an area trigger ends.
        /// </summary>
        [Serializable]
        internal sealed class TriggerEndUnityEvent : UnityEvent<PhysicsAreaCallbacks.TriggerEndEvent> { }

        /// <summary>
        /// Settings describing how an area contributes a layer to a composite.
        /// </summary>
        [Serializable]
        public struct LayerSettings
        {
            /// <summary>
            /// Lower bound of the curve stride's inspector range. The default of 0.06 lies inside
            /// [0.02, 1]. Range only limits the inspector, so the curveStride setter can store any
            /// float.
            /// </summary>
            internal const float MinCurveStride = 0.02f;

            /// <summary>
            /// Its default is the enum's zero value, which is what defaultSettings assigns.
            /// </summary>
            [SerializeField]
            internal PhysicsComposer.Operation m_Operation;
            [SerializeField]
            internal int m_Order;
            [SerializeField]
            [Range(MinCurveStride, 1f)]
            internal float m_CurveStride;
            [SerializeField]
            internal bool m_ReverseWinding;

            /// <summary>
            /// Gets the default layer settings.
            /// </summary>
            public static LayerSettings defaultSettings => new LayerSettings
            {
                m_Operation = default,
                m_Order = 0,
                m_CurveStride = 0.06f,
                m_ReverseWinding = false
            };

            /// <summary>
            /// Gets or sets the composer operation applied by this layer.
            /// </summary>
            public PhysicsComposer.Operation operation { get => m_Operation; set => m_Operation = value; }

            /// <summary>
            /// Gets or sets the layer order.
            /// </summary>
            public int order { get => m_Order; set => m_Order = value; }

            /// <summary>
            /// Gets or sets the stride used when sampling curves.
            /// </summary>
            public float curveStride { get => m_CurveStride; set => m_CurveStride = value; }

            /// <summary>
            /// Gets or sets whether the layer's winding is reversed.
            /// </summary>
            public bool reverseWinding { get => m_ReverseWinding; set => m_ReverseWinding = value; }
        }

        /// <summary>
        /// Copied onto every shape in BuildShapes and ApplyDefinition. Changing it has no effect on
        /// live shapes until one of those runs.
        /// </summary>
        [SerializeField]
        internal PhysicsUserData m_UserData = default;
        /// <summary>
        /// Its matrix is multiplied on the right of the pose-relative matrix in OnCreatePhysics,
        /// BuildNativeShapes and AddToComposer, so it acts in area-local space first. Its
        /// scaleRadius flag is passed through to GenerateShapes.
        /// </summary>
        [SerializeField]
        internal PhysicsCompoundTransform m_Transformation = PhysicsCompoundTransform.defaultValue;
        /// <summary>
        /// Defaults to Area, so new areas receive native events themselves and forward them to the
        /// callback target.
        /// </summary>
        [SerializeField]
        internal CallbackSourceType m_CallbackSource = CallbackSourceType.Area;
        /// <summary>
        /// Read through dispatchTarget rather than directly whenever events are forwarded.
        /// </summary>
        [SerializeField]
        internal MonoBehaviour m_CallbackTarget;
        /// <summary>
        /// Defaults to true, so events involving a shape without an owning area are dropped unless
        /// this is cleared.
        /// </summary>
        [SerializeField]
        internal bool m_AreasOnly = true;
        /// <summary>
        /// Restored to the default definition by OnProviderReset; no other field is reset there.
        /// </summary>
        [SerializeField]
        internal PhysicsShapeDefinition m_Definition = PhysicsShapeDefinition.defaultDefinition;
        // Assigned externalized configuration assets; when set, they override the inline values.
        [SerializeField]
        internal Assets.PhysicsAreaDefinition m_DefinitionAsset;
        /// <summary>
        /// When assigned, overrides only the contact filter of whichever definition is active.
        /// </summary>
        [SerializeField]
        internal Assets.PhysicsContactFilter m_ContactAsset;
        /// <summary>
        /// When assigned, overrides only the surface material of whichever definition is active.
        /// </summary>
        [SerializeField]
        internal Assets.PhysicsSurfaceMaterial m_MaterialAsset;
        /// <summary>
        /// Stores the definition asset notifications are currently subscribed to, so a provider tracks
        /// which asset was applied.
        /// </summary>
        private Assets.PhysicsAreaDefinition m_SubscribedDefinitionAsset;
        /// <summary>
        /// Records the exact contact-filter instance that was subscribed. Unsubscribing then
        /// detaches from that instance even if m_ContactAsset has since been reassigned.
        /// </summary>
        private Assets.PhysicsContactFilter m_SubscribedContact;
        /// <summary>
        /// Records the subscribed material instance, for the same reason as the contact filter.
        /// </summary>
        private Assets.PhysicsSurfaceMaterial m_SubscribedMaterial;
        /// <summary>
        /// Records the geometry asset that geometryAssetBase returned when subscribing, so later
        /// changes to that virtual value do not strand a subscription.
        /// </summary>
        private Assets.PhysicsAssetBase m_SubscribedGeometry;
        /// <summary>
        /// Created once in SubscribeAssets and reused for every += and -=, so the add and remove
        /// calls use the same handler.
        /// </summary>
        private Action m_OnAssetChangedHandler;

        /// <summary>
        /// Invoked by the native handlers whenever callbackSource is not Area. Because
        /// resolvedCallbackTarget returns this only for Area and Events, in practice these fire for
        /// the Events source.
        /// </summary>
        [SerializeField]
        internal ContactBeginUnityEvent onContactBegin = new ContactBeginUnityEvent();
        /// <summary>
        /// Counterpart of onContactBegin for contact end, invoked under the same source conditions.
        /// </summary>
        [SerializeField]
        internal ContactEndUnityEvent onContactEnd = new ContactEndUnityEvent();
        /// <summary>
        /// Invoked for trigger begin whenever the source is not Area.
        /// </summary>
        [SerializeField]
        internal TriggerBeginUnityEvent onTriggerBegin = new TriggerBeginUnityEvent();
        /// <summary>
        /// Invoked for trigger end whenever the source is not Area.
        /// </summary>
        [SerializeField]
        internal TriggerEndUnityEvent onTriggerEnd = new TriggerEndUnityEvent();


        // Generates the native shapes for this area. The base class owns shape lifetime,
        // callback wiring, mass refresh and pose attachment; subclasses implement only
        // the actual geometry step.
        protected abstract void GenerateShapes(
            PhysicsBody body,
            Matrix4x4 relative,
            bool applyScaleRadius,
            PhysicsShapeDefinition shapeDefinition,
            NativeList<PhysicsShape> shapes
        );

        /// <summary>
        /// Gets or sets which area-native callbacks are forwarded to <see cref="callbackTarget"/>.
        /// </summary>
        public CallbackSourceType callbackSource { get => m_CallbackSource; set => m_CallbackSource = value; }

        /// <summary>
        /// Gets or sets the Unity component that receives dispatched physics callbacks.
        /// </summary>
        public MonoBehaviour callbackTarget
        {
            // Returns the stored target even when the current source is Off or Events, where it is
            // not used for dispatch.
            get => m_CallbackTarget;
            set
            {
                // Only a non-null value is validated. Assigning null clears the target whatever
                // the source is, and Unity's bool conversion also treats a destroyed object as
                // null here.
                if (value)
                {
                    // A target is meaningful only for the Shapes and Area sources. The guard
                    // receives both property names and the allowed sources for its report.
                    PhysicsSourceGuard.Require(
                        callbackSource == CallbackSourceType.Shapes || callbackSource == CallbackSourceType.Area,
                        nameof(callbackTarget), nameof(callbackSource), "Shapes or Area");

                    // Package components are rejected because they receive callbacks rather than
                    // handle them.
                    if (PhysicsCallbackTarget.IsPackageComponent(value))
                    {
                        throw new ArgumentException(
                            $"Cannot set '{nameof(callbackTarget)}' to a {value.GetType().Name}: a physics component " +
                            "receives callbacks rather than handling them, so they would never reach your own code.",
                            nameof(value));
                    }
                }

                // Stores the target without touching live shapes. Shapes pick up the change on the
                // next ApplyDefinition or shape build, where resolvedCallbackTarget is stamped
                // again.
                m_CallbackTarget = value;
            }
        }

        // The component callbacks are dispatched to.
        private MonoBehaviour dispatchTarget => PhysicsCallbackTarget.Dispatchable(m_CallbackTarget);

        /// <summary>
        /// Gets or sets whether contact and trigger callbacks are delivered only when both contacted
        /// shapes are owned by <see cref="PhysicsArea"/>s.
        /// </summary>
        public bool areasOnly { get => m_AreasOnly; set => m_AreasOnly = value; }

        /// <summary>
        /// The callback target registered on every shape generated by this area, derived from
        /// the current callback source and target.
        /// </summary>
        protected object resolvedCallbackTarget
        {
            get
            {
                // Off gives null, so shapes report to nobody. Shapes hands each shape the user
                // component itself, so events bypass the area. Area and Events both fall to
                // default and return this area, whose handlers then choose between the interface
                // target and the Unity events.
                switch (callbackSource)
                {
                    case CallbackSourceType.Off:
                        return null;
                    case CallbackSourceType.Shapes:
                        return dispatchTarget;
                    default:
                        return this;
                }
            }
        }

        // PhysicsCallbacks.IContactCallback
        void PhysicsCallbacks.IContactCallback.OnContactBegin2D(PhysicsEvents.ContactBeginEvent beginEvent)
        {
            // Begin events without the firstGroup flag are dropped. All shapes built in one
            // BuildShapes call share one physics group, so forwarding follows that flag rather
            // than every shape pair.
            if (!beginEvent.firstGroup)
                return;

            // With areasOnly off this succeeds even when one or both areas come back null.
            if (!TryResolveAreas(beginEvent.shapeA, beginEvent.shapeB, out PhysicsArea areaA, out PhysicsArea areaB))
                return;

            var areaEvent = new PhysicsAreaCallbacks.ContactBeginEvent(areaA, areaB, beginEvent);
            // Under Area the event reaches the target only if it implements the area-level contact
            // interface; otherwise it is dropped. Any other source that reaches here, in practice
            // Events, goes to the Unity event.
            if (callbackSource == CallbackSourceType.Area)
            {
                if (dispatchTarget is PhysicsAreaCallbacks.IContactCallback callback)
                    callback.OnContactBegin2D(areaEvent);
            }
            else
            {
                onContactBegin.Invoke(areaEvent);
            }
        }

        void PhysicsCallbacks.IContactCallback.OnContactEnd2D(PhysicsEvents.ContactEndEvent endEvent)
        {
            // End events are forwarded only when flagged lastGroup, mirroring the firstGroup
            // filter on begin.
            if (!endEvent.lastGroup)
                return;

            // Resolution rules match the begin handler, so begin and end are filtered alike for
            // the same shape pair.
            if (!TryResolveAreas(endEvent.shapeA, endEvent.shapeB, out PhysicsArea areaA, out PhysicsArea areaB))
                return;

            var areaEvent = new PhysicsAreaCallbacks.ContactEndEvent(areaA, areaB, endEvent);
            // Same routing as contact begin: Area goes to a target implementing the area contact
            // interface, and anything else goes to onContactEnd.
            if (callbackSource == CallbackSourceType.Area)
            {
                if (dispatchTarget is PhysicsAreaCallbacks.IContactCallback callback)
                    callback.OnContactEnd2D(areaEvent);
            }
            else
            {
                onContactEnd.Invoke(areaEvent);
            }
        }

        // PhysicsCallbacks.ITriggerCallback
        void PhysicsCallbacks.ITriggerCallback.OnTriggerBegin2D(PhysicsEvents.TriggerBeginEvent beginEvent)
        {
            // Trigger begins are forwarded only when flagged firstGroup, as for contacts.
            if (!beginEvent.firstGroup)
                return;

            // The trigger shape resolves to the first area and the visitor shape to the second,
            // matching the event's constructor order.
            if (!TryResolveAreas(beginEvent.triggerShape, beginEvent.visitorShape, out PhysicsArea triggerArea, out PhysicsArea visitorArea))
                return;

            var areaEvent = new PhysicsAreaCallbacks.TriggerBeginEvent(triggerArea, visitorArea, beginEvent);
            // Area routes to a target implementing the area trigger interface; any other source
            // invokes onTriggerBegin.
            if (callbackSource == CallbackSourceType.Area)
            {
                if (dispatchTarget is PhysicsAreaCallbacks.ITriggerCallback callback)
                    callback.OnTriggerBegin2D(areaEvent);
            }
            else
            {
                onTriggerBegin.Invoke(areaEvent);
            }
        }

        void PhysicsCallbacks.ITriggerCallback.OnTriggerEnd2D(PhysicsEvents.TriggerEndEvent endEvent)
        {
            // Trigger ends are forwarded only when flagged lastGroup.
            if (!endEvent.lastGroup)
                return;

            // Same trigger-then-visitor resolution as the begin handler.
            if (!TryResolveAreas(endEvent.triggerShape, endEvent.visitorShape, out PhysicsArea triggerArea, out PhysicsArea visitorArea))
                return;

            var areaEvent = new PhysicsAreaCallbacks.TriggerEndEvent(triggerArea, visitorArea, endEvent);
            // Area routes to the trigger interface target; anything else invokes onTriggerEnd.
            if (callbackSource == CallbackSourceType.Area)
            {
                if (dispatchTarget is PhysicsAreaCallbacks.ITriggerCallback callback)
                    callback.OnTriggerEnd2D(areaEvent);
            }
            else
            {
                onTriggerEnd.Invoke(areaEvent);
            }
        }

        // Looks up the areas owning both shapes; fails when areasOnly is set and either shape has no owning area.
        private bool TryResolveAreas(PhysicsShape shapeA, PhysicsShape shapeB, out PhysicsArea areaA, out PhysicsArea areaB)
        {
            // An invalid shape, or one whose owner is not a PhysicsArea, yields null. Areas set
            // themselves as owner through SetOwner in BuildShapes.
            areaA = shapeA.isValid ? shapeA.owner as PhysicsArea : null;
            areaB = shapeB.isValid ? shapeB.owner as PhysicsArea : null;

            // Example: an area touching a shape that has no owning area gets areaB null. With
            // areasOnly true this returns false and the event is dropped; with it false the event
            // is forwarded carrying the null.
            return !areasOnly || (areaA != null && areaB != null);
        }

        // PhysicsCallbacks.ITransformChangedCallback
        void PhysicsCallbacks.ITransformChangedCallback.OnTransformChanged(PhysicsEvents.TransformChangeEvent transformChangeEvent)
        {
            // Disabled or inactive areas ignore transform notifications entirely, including the
            // composite notification below.
            if (!isActiveAndEnabled)
                return;

            // A Translation-only or Rotation-only change masks to zero against Scale, CustomSpace
            // and WorldChanged and returns here, so a plain move never rebuilds through this path.
            if ((transformChangeEvent.changeReason & RebuildTransformReasons) == 0)
                return;

            // Notify the composite before the rebuild is requested.
            RaiseContributionChanged();

            // When the pose is provided by this area's own game object, only a rotation,
            // translation or scale requires a rebuild, unless the area rebuilds on its own
            // transform moving; the body carries no scale, so a scaled object needs new shapes.
            if (!rebuildOnOwnTransformMove
                && resolvedPose != null
                && resolvedPose.gameObject == gameObject
                && (transformChangeEvent.changeReason & (PhysicsWorld.TransformChangeReason.Rotation | PhysicsWorld.TransformChangeReason.Translation | PhysicsWorld.TransformChangeReason.Scale)) == 0)
            {
                // Example: a CustomSpace-only change on an area whose pose lives on its own game
                // object ends here after notifying the composite, while a Scale-only change, or
                // CustomSpace together with Translation, continues to the rebuild request.
                return;
            }

            // Reached for any rebuild reason when the pose comes from another object or is null,
            // or when the derived area sets rebuildOnOwnTransformMove.
            RequestRebuild();
        }

        // Whether this area rebuilds itself on its OWN transform moving (rotate/translate/reparent).
        protected virtual bool rebuildOnOwnTransformMove => false;

        /// <summary>
        /// Gets whether this area is selected. Always reports false.
        /// </summary>
        public bool isSelected { get => false; }

        // IPhysicsSelectable
        void IPhysicsSelectable.Select() => SetSelectedDrawing(true);
        /// <summary>
        /// Select and Deselect both go through SetSelectedDrawing, so derived areas need no
        /// selection code of their own.
        /// </summary>
        void IPhysicsSelectable.Deselect() => SetSelectedDrawing(false);

        // Walks the shape set and applies highlight identically for any area subclass.
        private void SetSelectedDrawing(bool selectedDrawing)
        {
            // Covers both a disposed list, after disable or before first enable, and an area that
            // generated nothing.
            if (m_Shapes.IsCreated == false || m_Shapes.Length == 0)
                return;

            // Applies the highlight to the whole set in one batch call rather than shape by shape.
            PhysicsShape.SetSelectedDrawing(m_Shapes.AsReadOnlySpan(), selectedDrawing);
        }

        // Whether this area's geometry may contribute to an owning composite. Derived areas that
        // cannot contribute override this to return false.
        //
        // Composed with contributesToOwningComposite (below), which additionally requires the area to
        // be a composite member.
        protected internal virtual bool canContributeToComposer => true;

        // Hook for derived areas to add their contour layers to a composer, mapped through the
        // supplied area-to-composer transform.
        protected virtual void AddCompositeLayers(
            PhysicsComposer composer,
            Matrix4x4 areaToComposer,
            PhysicsTransform extraTransform,
            PhysicsArea.LayerSettings composite,
            int order)
        {
        }

        // Adds this area's layers to the composer, mapping its local contour through its own
        // transform into the composer's space.
        internal void AddToComposer(
            PhysicsComposer composer,
            Matrix4x4 areaToComposer,
            PhysicsTransform extraTransform,
            PhysicsArea.LayerSettings composite,
            int order) =>
            AddCompositeLayers(composer, areaToComposer * m_Transformation.matrix, extraTransform, composite, order);

        // Generates native shapes into the supplied list, relative to the given matrix and this area's transform.
        internal void BuildNativeShapes(PhysicsBody body, Matrix4x4 relative, PhysicsShapeDefinition shapeDefinition, NativeList<PhysicsShape> shapes) =>
            GenerateShapes(body, relative * m_Transformation.matrix, m_Transformation.scaleRadius, shapeDefinition, shapes);

        // Whether this area is a composite member whose geometry contributes to that composite.
        internal bool contributesToOwningComposite =>
            resolvedPose != null && resolvedPose.compositeMode && canContributeToComposer;

        /// <summary>
        /// Gets or sets the inline shape definition used for newly generated shapes.
        /// </summary>
        public PhysicsShapeDefinition definition
        {
            // Returns the inline definition only; activeDefinition is what shapes actually receive
            // when assets are assigned.
            get => m_Definition;
            // Changing the inline definition does not touch live shapes; ApplyDefinition pushes
            // it.
            set => m_Definition = value;
        }

        /// <summary>
        /// Gets or sets an externalized definition asset. When assigned, it overrides the inline
        /// <see cref="definition"/> for this component's play-mode instance; the asset is then shared
        /// and must be treated as read-only by gameplay logic. Setting this does not by itself rebuild a
        /// playing instance.
        /// </summary>
        public Assets.PhysicsAreaDefinition definitionAsset
        {
            get => m_DefinitionAsset;
            // Stores the reference only. The change notification stays on the previously
            // subscribed asset until assets are unsubscribed and subscribed again around physics
            // teardown and creation.
            set => m_DefinitionAsset = value;
        }

        /// <summary>
        /// Gets or sets an externalized contact-filter asset, overriding the definition's filter
        /// when assigned.
        /// </summary>
        public Assets.PhysicsContactFilter contactAsset
        {
            get => m_ContactAsset;
            // Takes effect on shapes only through ApplyDefinition or a rebuild. Subscription to
            // the new asset waits for the next SubscribeAssets.
            set => m_ContactAsset = value;
        }

        /// <summary>
        /// Gets or sets an externalized surface-material asset, overriding the definition's
        /// material when assigned.
        /// </summary>
        public Assets.PhysicsSurfaceMaterial materialAsset
        {
            get => m_MaterialAsset;
            // Like the contact asset, this is applied to shapes only at the next ApplyDefinition
            // or build, and subscribed only at the next SubscribeAssets.
            set => m_MaterialAsset = value;
        }

        /// <summary>
        /// The material, contact filter, and definition this area currently applies: an assigned
        /// asset takes precedence over the corresponding inline value, per shape property.
        /// </summary>
        public PhysicsShapeDefinition activeDefinition
        {
            get
            {
                // The definition asset replaces the whole inline definition, then the contact
                // asset overrides the filter and the material asset the material. Example:
                // definition asset D plus material asset M gives D's filter with M's material.
                PhysicsShapeDefinition result = m_DefinitionAsset != null ? m_DefinitionAsset.value : m_Definition;
                if (m_ContactAsset != null)
                    result.contactFilter = m_ContactAsset.value;
                if (m_MaterialAsset != null)
                    result.surfaceMaterial = m_MaterialAsset.value;
                return result;
            }
        }

        /// <summary>
        /// Reapplies the active definition (and user data and callback target) to every shape this
        /// area currently owns without rebuilding geometry. Use when surface material or contact
        /// filter changes at runtime instead of polling the active definition each frame.
        /// </summary>
        public virtual void ApplyDefinition()
        {
            // No list exists before the first enable or after disable, so there is nothing to
            // apply. The applied snapshot is also left unchanged.
            if (!m_Shapes.IsCreated)
                return;

            // Resolved once so every shape gets the same merged definition from this call.
            PhysicsShapeDefinition shapeDefinition = activeDefinition;
            for (int i = 0; i < m_Shapes.Length; ++i)
            {
                PhysicsShape shape = m_Shapes[i];

                // Invalid entries are skipped, but the snapshot below is still recorded as if all
                // shapes were updated.
                if (!shape.isValid)
                    continue;

                // Geometry is untouched; only the definition, user data and callback target are
                // rewritten on existing shapes.
                shape.definition = shapeDefinition;
                shape.userData = userData;
                shape.callbackTarget = resolvedCallbackTarget;
            }

            // The snapshot lets shapesCarryCurrentDefinition report true until the configuration
            // changes again.
            RecordAppliedDefinition();
        }

        // Snapshots what the current native shapes were configured with, so the owning composite can
        // tell a true geometry change from a material/contact/user-data/callback change.
        private void RecordAppliedDefinition()
        {
            // Records the full activeDefinition, not the copy BuildShapes passes to
            // GenerateShapes, so the cleared startMassUpdate flag never enters the snapshot.
            m_AppliedDefinition = activeDefinition;
            m_AppliedUserData = userData;
            // shapesCarryCurrentDefinition compares this with == on object, which is reference
            // equality, while user data and definition use Equals.
            m_AppliedCallbackTarget = resolvedCallbackTarget;
        }

        // True when native shapes already carry the full current configuration, so an apply is a
        // definition-only refresh and needs no rebuild.
        private bool shapesCarryCurrentDefinition =>
            m_AppliedCallbackTarget == resolvedCallbackTarget &&
            m_AppliedUserData.Equals(userData) &&
            m_AppliedDefinition.Equals(activeDefinition);

        /// <summary>
        /// The externalized geometry asset this area is driven by, or null. Used so an asset's change
        /// notification finds the areas that consume it. Derived areas return their asset; the base
        /// returns null.
        /// </summary>
        protected internal virtual Assets.PhysicsAssetBase geometryAssetBase => null;

        /// <summary>
        /// Whether this area consumes the given geometry asset.
        /// </summary>
        internal virtual bool ReferencesGeometryAsset(Assets.PhysicsAssetBase asset) =>
            geometryAssetBase == asset;

        // Subscribes every referenced asset, with ONE handler delegate allocated per area lifetime
        // (re-enable after a disable must not add a duplicate handler).
        private void SubscribeAssets()
        {
            // Kept across disable and enable, so each subscribe and unsubscribe pair uses the same
            // handler.
            if (m_OnAssetChangedHandler == null)
                m_OnAssetChangedHandler = OnAssetChanged;

            // Each asset is subscribed and recorded only if assigned; unassigned ones leave their
            // recorded slot as it was.
            if (m_DefinitionAsset != null)
            {
                m_DefinitionAsset.Changed += m_OnAssetChangedHandler;
                // The recorded instance is what UnsubscribeAssets later detaches from.
                m_SubscribedDefinitionAsset = m_DefinitionAsset;
            }
            if (m_ContactAsset != null)
            {
                m_ContactAsset.Changed += m_OnAssetChangedHandler;
                m_SubscribedContact = m_ContactAsset;
            }
            if (m_MaterialAsset != null)
            {
                m_MaterialAsset.Changed += m_OnAssetChangedHandler;
                m_SubscribedMaterial = m_MaterialAsset;
            }

            // geometryAssetBase is virtual and read once. Its value now is what gets recorded, so
            // a derived area that later returns a different asset still detaches the original.
            Assets.PhysicsAssetBase geometryAsset = geometryAssetBase;
            if (geometryAsset != null)
            {
                geometryAsset.Changed += m_OnAssetChangedHandler;
                m_SubscribedGeometry = geometryAsset;
            }
        }

        private void UnsubscribeAssets()
        {
            // Each slot is detached and nulled, so a second call without an intervening subscribe
            // does nothing.
            if (m_SubscribedDefinitionAsset != null)
            {
                m_SubscribedDefinitionAsset.Changed -= m_OnAssetChangedHandler;
                m_SubscribedDefinitionAsset = null;
            }
            if (m_SubscribedContact != null)
            {
                m_SubscribedContact.Changed -= m_OnAssetChangedHandler;
                m_SubscribedContact = null;
            }
            if (m_SubscribedMaterial != null)
            {
                m_SubscribedMaterial.Changed -= m_OnAssetChangedHandler;
                m_SubscribedMaterial = null;
            }
            if (m_SubscribedGeometry != null)
            {
                m_SubscribedGeometry.Changed -= m_OnAssetChangedHandler;
                m_SubscribedGeometry = null;
            }
        }

        private void OnAssetChanged()
        {
            RequestRebuild();
        }

        /// <summary>
        /// Whether shape radii and widths scale with the effective Transformation.scale
        /// (world x world). False for pose-only areas that should not inflate with anisotropic
        /// custom space. Derived classes that have no widths concept can simply ignore this.
        /// </summary>
        protected internal virtual bool usesScaleRadius => true;

        /// <summary>
        /// Whether this area exposes an interactive geometry editor. Defaults to false; derived
        /// classes that ship one override this.
        /// </summary>
        protected internal virtual bool supportsGeometryEditing => false;

        /// <summary>
        /// Whether this area contributes a single native shape bounded by one path, or a forest of
        /// shapes that the composite interprets as regions and holes. Defaults to true for
        /// convenience; derived classes that emit several shapes (cut, merged, ...) override.
        /// </summary>
        protected internal virtual bool producesSingleShape => true;

        /// <summary>
        /// The displayed inspector section title for the area-specific geometry block. Derived areas
        /// return their geometry name.
        /// </summary>
        protected internal virtual string areaSectionTitle => "Geometry";

        // Whether this component, standalone, must supply its own pose: it has no resolved pose
        // and is in Auto mode.
        internal bool needsPoseOnThisGameObject => resolvedPose == null && source == PoseSource.Auto;

        /// <summary>
        /// Gets or sets the area transform inherited by all generated shapes.
        /// </summary>
        public PhysicsCompoundTransform transformation { get => m_Transformation; set => m_Transformation = value; }

        /// <summary>
        /// Gets or sets whether shape size values scale with the owning body's world scale.
        /// </summary>
        public bool scaleRadius { get => m_Transformation.scaleRadius; set => m_Transformation.scaleRadius = value; }

        /// <summary>
        /// Gets or sets the user payload assigned to generated shapes.
        /// </summary>
        internal PhysicsUserData userData { get => m_UserData; set => m_UserData = value; }

        /// <summary>
        /// Persistent native list created in OnProviderEnable and disposed in OnProviderDisable.
        /// Readers such as shapeCount, hasShapes and shapeSpan check IsCreated, because outside
        /// that window the list is a default struct.
        /// </summary>
        private NativeList<PhysicsShape> m_Shapes;
        /// <summary>
        /// Created for each non-empty BuildShapes and passed to both SetOwner and DestroyBatch. It
        /// is reset to zero in DestroyShapes.
        /// </summary>
        private int m_OwnerKey;

        // User data, callback target, and resolved definition the current shapes were last
        // successfully configured with. Written only where a shape set is created or its
        // definition applied.
        private PhysicsShapeDefinition m_AppliedDefinition;
        /// <summary>
        /// Part of the applied snapshot; compared with Equals against the current userData.
        /// </summary>
        private PhysicsUserData m_AppliedUserData;
        /// <summary>
        /// Part of the applied snapshot; compared by reference against resolvedCallbackTarget.
        /// </summary>
        private object m_AppliedCallbackTarget;

        /// <summary>
        /// Raised after this area generates its shape set.
        /// </summary>
        public event Action<PhysicsArea> ShapeCreated;

        /// <summary>
        /// Raised before this area destroys its generated shape set.
        /// </summary>
        public event Action<PhysicsArea> ShapeDestroyed;

        /// <summary>
        /// Applies the current geometry to the live native shapes, regenerating them.
        /// </summary>
        public virtual void ApplyGeometry()
        {
            // Destroying shapes and recreating them changes what the composite may borrow from this
            // area, so notify it first.
            RaiseContributionChanged();
            // The composite has already been told of the change, so it can react before the
            // current shapes are replaced.
            Rebuild();
        }


        // PhysicsPoseProvider template implementations

        protected override void OnProviderEnable()
        {
            // Allocates only when no list exists, so a repeated enable keeps the existing list and
            // its shapes.
            if (!m_Shapes.IsCreated)
                m_Shapes = new NativeList<PhysicsShape>(Allocator.Persistent);

            // Paired with the unregister call in OnProviderDisable. Without it, OnTransformChanged
            // would not be called for this transform.
            PhysicsWorld.RegisterTransformChange(transform, this);
        }

        protected override void OnProviderDisable()
        {
            // Detach from the owning composite before going away; component disable order
            // isn't guaranteed.
            if (resolvedPose != null && resolvedPose.composite != null)
                resolvedPose.composite.DetachArea(this);

            // Done after the composite detach and before disposal, so no transform callback can
            // reach a disposed list.
            PhysicsWorld.UnregisterTransformChange(transform, this);

            // Disposal frees only the list. After it, shapeCount reads zero and hasShapes reads
            // false because both check IsCreated.
            if (m_Shapes.IsCreated)
                m_Shapes.Dispose();
        }

        // Attach to the owning composite once enabling has completed. Re-attaches on every re-enable.
        protected override void OnProviderEnableComplete()
        {
            // The area is attached only when its pose has a composite, and is attached again on
            // every re-enable.
            if (resolvedPose != null && resolvedPose.composite != null)
                resolvedPose.composite.AttachArea(this, resolvedPose);
        }

        protected override void OnBeforeCreatePhysics()
        {
            // Subscription comes before the derived OnAreaEnable hook, so derived code runs with
            // assets already subscribed.
            SubscribeAssets();
            OnAreaEnable();
        }

        protected override void OnAfterDestroyPhysics()
        {
            // Assets are unsubscribed before the derived OnAreaDisable hook runs.
            UnsubscribeAssets();
            OnAreaDisable();
        }

        protected override void OnCreatePhysics(PhysicsBody resolvedBody)
        {
            // Without a resolved pose, a valid body or usable transforms, no shapes are built and
            // the area stays empty.
            if (!this.TryGetRelativeMatrix(out Matrix4x4 relative))
                return;

            // The transformation matrix sits on the right, so a point is first moved by the area
            // transformation and then mapped into the body's frame.
            BuildShapes(
                resolvedBody,
                relative * m_Transformation.matrix,
                m_Transformation.scaleRadius,
                activeDefinition);
        }

        protected override void OnDestroyPhysics() => DestroyShapes();

        // Hooks for derived areas that own extra state. Base implementations are no-ops.
        // Called from OnBeforeCreatePhysics / OnAfterDestroyPhysics after the base wiring runs.
        protected virtual void OnAreaEnable() { }
        protected virtual void OnAreaDisable() { }

        // Notifies the owning composite that this area's contribution changed.
        private protected void RaiseContributionChanged()
        {
            if (resolvedPose != null && resolvedPose.composite != null)
                resolvedPose.composite.AreaChanged(this);
        }

        protected override void OnProviderReset()
        {
            // Only the inline definition is reset; assets, callbacks and transformation keep their
            // values.
            m_Definition = PhysicsShapeDefinition.defaultDefinition;
        }

        /// <summary>
        /// Returns a compact debug string for this area.
        /// </summary>
        public override string ToString()
        {
            // shapeCount is zero when the list is not allocated, so a disabled area reports 0
            // shapes.
            return $"{GetType().Name} ({shapeCount} shapes)";
        }

        private void BuildShapes(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition)
        {
            // Building needs an allocated list, which exists only while the provider is enabled.
            if (!m_Shapes.IsCreated)
                return;

            // Generate all native shapes for this area's current geometry. Mass is deferred until
            // after the batch setup so the area only re-derives mass once.
            PhysicsShapeDefinition geometryDefinition = shapeDefinition;
            // The flag is cleared on a local copy only, so the caller's definition and the
            // recorded snapshot keep the original value. For example, five generated shapes then
            // cost one mass update at the end instead of five.
            geometryDefinition.startMassUpdate = false;
            GenerateShapes(body, relative, applyScaleRadius, geometryDefinition, m_Shapes);

            // With nothing generated there is no group, no owner key, no mass refresh and no
            // ShapeCreated event, and the snapshot keeps its previous values.
            if (m_Shapes.Length == 0)
                return;

            // Assign user data, callback target and one shared group to every generated shape.
            PhysicsWorld.PhysicsGroup group = PhysicsWorld.CreateGroup();
            // A fresh group is created on each build, and every shape generated in this call
            // shares it.
            for (int i = 0; i < m_Shapes.Length; ++i)
            {
                PhysicsShape shape = m_Shapes[i];
                shape.userData = userData;
                shape.callbackTarget = resolvedCallbackTarget;
                shape.physicsGroup = group;
            }

            // Recorded only after shapes exist and carry their target and user data, so the
            // snapshot describes real shapes.
            RecordAppliedDefinition();

            // Ownership claim for the generated shapes. The owner key surfaces via
            // PhysicsShape.owner on every callback path.
            m_OwnerKey = PhysicsWorld.CreateOwnerKey(this);
            // After this, shape.owner on each shape resolves to this area, which TryResolveAreas
            // relies on.
            PhysicsShape.SetOwner(m_Shapes.AsReadOnlySpan(), this, m_OwnerKey);

            // Mass is refreshed only for a valid body. Shapes generated against an invalid body
            // get no mass update.
            if (body.isValid)
                body.ApplyMassFromShapes();

            // Raised last, so listeners see shapes that already carry their owner, group and
            // refreshed mass.
            RaiseShapeCreated();
        }

        // Protected raisers let derived providers mirror the base shape-lifecycle semantics.
        protected void RaiseShapeCreated() => ShapeCreated?.Invoke(this);
        /// <summary>
        /// Called by DestroyShapes before the batch is destroyed, so listeners can still read the
        /// shapes.
        /// </summary>
        protected void RaiseShapeDestroyed() => ShapeDestroyed?.Invoke(this);

        internal bool TryGetRelativeMatrix(out Matrix4x4 relative)
        {
            // Relative stays identity on every failure path.
            relative = Matrix4x4.identity;

            if (resolvedPose == null)
                return false;

            PhysicsBody resolved = resolvedPose.body;
            // A pose without a valid body yields false, which makes OnCreatePhysics skip building.
            if (!resolved.isValid)
                return false;

            // The pose's transform is the anchor and this area's transform is the local frame,
            // evaluated in the pose's resolved world.
            return TryGetRelativeMatrix(
                resolvedPose.transform,
                transform,
                resolvedPose.resolvedWorld,
                out relative);
        }

        // Geometry-side variant: for composite-mode providers the relative matrix is computed
        // against the resolved world; otherwise it falls back to the body-relative matrix.
        internal bool TryGetGeometryRelativeMatrix(out Matrix4x4 relative)
        {
            // In composite mode the body-validity check of the instance overload is skipped, so
            // only a valid world and usable transforms are needed.
            if (resolvedPose != null && resolvedPose.compositeMode)
                return TryGetRelativeMatrix(
                    resolvedPose.transform,
                    transform,
                    resolvedPose.resolvedWorld,
                    out relative);

            // Otherwise this uses the instance overload, which also requires a resolved pose with
            // a valid body.
            return this.TryGetRelativeMatrix(out relative);
        }

        /// <summary>
        /// Computes the matrix from a local area transform into an anchor transform, expressed in
        /// <paramref name="world"/>'s transform plane.
        /// </summary>
        internal static bool TryGetRelativeMatrix(Transform anchor, Transform local, PhysicsWorld world, out Matrix4x4 relative)
        {
            relative = Matrix4x4.identity;

            // Any missing transform or an invalid world fails before any plane math.
            if (anchor == null || local == null || !world.isValid)
                return false;

            PhysicsWorld.TransformPlane plane = world.transformPlane;
            // Both transforms must yield plane matrices; a collapsed in-plane scale or an invalid
            // TRS on either one fails the whole call.
            if (!TryGetPlaneMatrix(anchor, plane, out Matrix4x4 anchorPlane) ||
                !TryGetPlaneMatrix(local, plane, out Matrix4x4 localPlane))
            {
                return false;
            }

            // A custom plane is mapped back through the world's custom-space transform and then
            // treated as the XY plane.
            var customPlane = world.transformPlaneCustom;
            // For CarrierYZ both plane matrices are multiplied by the custom space's fromCustom
            // matrix, and the remaining math runs as XY.
            if (plane == PhysicsWorld.TransformPlane.CarrierYZ)
            {
                Matrix4x4 toWorldSpace = customPlane.fromCustom;
                anchorPlane = toWorldSpace * anchorPlane;
                localPlane = toWorldSpace * localPlane;
                plane = PhysicsWorld.TransformPlane.XY;
            }

            // customPlane is passed by reference along with the possibly rewritten plane, and the
            // result is written into relative, which starts as identity.
            return PhysicsMath.TryGetRelativeMatrix2D(ref anchorPlane, ref localPlane, plane, ref customPlane, ref relative);
        }

        // Each transform's matrix for the world's transform plane. Returns false when the lossy scale
        // is (near) zero on either in-plane axis. When the out-of-plane scale is (near) zero, the
        // matrix is rebuilt from position and rotation with that scale component set to one.
        private static bool TryGetPlaneMatrix(Transform t, PhysicsWorld.TransformPlane plane, out Matrix4x4 matrix)
        {
            matrix = default;

            // After swizzling, x and y are the in-plane scale components and z is the out-of-plane
            // one.
            Vector3 scale = PhysicsMath.Swizzle(t.lossyScale, plane);
            // Example: an in-plane scale of (1, 0) fails here, so no relative matrix is produced
            // and no shapes are built for that transform.
            if (Mathf.Abs(scale.x) < 1e-5f || Mathf.Abs(scale.y) < 1e-5f)
                return false;

            // Only an out-of-plane scale at or above 1e-5 keeps the transform's own matrix. A zero
            // or negative value goes to the rebuild below, where the component is replaced by one.
            if (scale.z >= 1e-5f)
            {
                matrix = t.localToWorldMatrix;
                // ValidTRS decides the result, so a matrix that fails it fails the plane lookup.
                return matrix.ValidTRS();
            }

            // Example: an in-plane scale of (2, 3) with out-of-plane 0 builds (2, 3, 1), which
            // passes through Swizzle for the plane before the TRS is made.
            var clamped = PhysicsMath.Swizzle(new Vector3(scale.x, scale.y, 1f), plane);
            matrix = Matrix4x4.TRS(t.position, t.rotation, clamped);
            return true;
        }

        private void DestroyShapes()
        {
            // An empty or missing set returns before ShapeDestroyed is raised, so listeners hear
            // only about real shape sets.
            if (!m_Shapes.IsCreated || m_Shapes.Length == 0)
                return;

            // Raised while the shapes still exist, so handlers can still read them.
            RaiseShapeDestroyed();

            // Capture the body before destruction so its mass can be refreshed afterward.
            PhysicsBody body = default;
            // The body of the first valid shape is the one whose mass is refreshed after
            // destruction.
            for (int i = 0; i < m_Shapes.Length; ++i)
            {
                PhysicsShape shape = m_Shapes[i];
                if (shape.isValid)
                {
                    body = shape.body;
                    break;
                }
            }

            // The owner key from BuildShapes is passed with the batch, matching the key given to
            // SetOwner.
            PhysicsShape.DestroyBatch(m_Shapes.AsReadOnlySpan(), false, m_OwnerKey);

            // Owner key is retired with the batch above; clear both so the area's empty state
            // reads as "no area", not "area holding a stale key that resolves to null".
            m_Shapes.Clear();
            // After this, hasShapes is false and shapeCount is zero, while the list stays
            // allocated for the next build.
            m_OwnerKey = 0;

            // If every shape was already invalid, body stays default and no mass refresh happens.
            if (body.isValid)
                body.ApplyMassFromShapes();
        }

        /// <summary>
        /// Gets the first generated shape, or a default invalid shape when none exist.
        /// </summary>
        public PhysicsShape shape => shapeCount > 0 ? this[0] : default;

        /// <summary>
        /// Gets a generated shape by index.
        /// </summary>
        public PhysicsShape this[int index] => m_Shapes[index];

        /// <summary>
        /// Returns whether this area currently owns generated shapes.
        /// </summary>
        public bool hasShapes => m_Shapes.IsCreated && m_Shapes.Length > 0;

        /// <summary>
        /// Gets the generated shape count.
        /// </summary>
        public int shapeCount => m_Shapes.IsCreated ? m_Shapes.Length : 0;

        /// <summary>
        /// Returns an enumerator that follows this area's currently generated shape set.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Enumerator over an area's generated shapes.
        /// </summary>
        public struct Enumerator : IEnumerator<PhysicsShape>
        {
            private readonly PhysicsArea m_Area;
            /// <summary>
            /// Starts at -1, before the first shape, so the first MoveNext moves to index zero.
            /// </summary>
            private int m_Index;

            internal Enumerator(PhysicsArea area)
            {
                m_Area = area;
                // Before the first MoveNext, Current would index -1, so callers must advance
                // first.
                m_Index = -1;
            }

            /// <summary>
            /// Gets the current generated shape.
            /// </summary>
            public PhysicsShape Current => m_Area[m_Index];

            /// <summary>
            /// The non-generic Current boxes the PhysicsShape value.
            /// </summary>
            object IEnumerator.Current => Current;

            /// <summary>
            /// Advances to the next generated shape.
            /// </summary>
            public bool MoveNext()
            {
                // Reads shapeCount on every step, so it follows a set that grows or shrinks during
                // enumeration. A default Enumerator with no area returns false at once.
                return m_Area != null && ++m_Index < m_Area.shapeCount;
            }

            /// <summary>
            /// Resets enumeration to before the first generated shape.
            /// </summary>
            public void Reset() => m_Index = -1;
            /// <summary>
            /// Releases enumerator resources.
            /// </summary>
            public void Dispose() { }
        }

        /// <summary>
        /// The interface forms box the struct enumerator; foreach over a PhysicsArea variable binds
        /// to the public GetEnumerator and avoids the boxing.
        /// </summary>
        IEnumerator<PhysicsShape> IEnumerable<PhysicsShape>.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Routes to the same struct enumerator, boxed as a non-generic IEnumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Read-only view over the currently generated shapes.
        private protected ReadOnlySpan<PhysicsShape> shapeSpan =>
            m_Shapes.IsCreated ? m_Shapes.AsArray().AsReadOnlySpan() : default;
    }
}
