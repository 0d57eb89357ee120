/*
 * Makes a capsule collision shape from geometry taken from an optional shared asset or, failing
 * that, the inline value. Creating a shape, rewriting an existing shape's capsule and adding a
 * composer layer all go through one private resolver, which transforms the active capsule by the
 * matrix it is given and then checks the result. So the three paths agree: with a missing asset or
 * an invalid transformed capsule, no shape is made, an existing shape is left as it was, and no
 * layer is added.
 */
using Unity.Mathematics;
using Unity.U2D.Physics.Assets;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// An area whose shape is a <see cref="CapsuleGeometry">capsule</see>.
    /// </summary>
    [AddComponentMenu("Physics 2D (Core)/Physics Area Capsule", 32)]
    [PhysicsCustomProperties]
    public sealed class PhysicsAreaCapsule : PhysicsAreaPrimitiveBase
    {
        /// <summary>
        /// Serialized inline capsule, starting from the type's default. It is read only through
        /// activeGeometry, after the asset has been considered.
        /// </summary>
        [SerializeField]
        internal CapsuleGeometry m_Geometry = CapsuleGeometry.defaultGeometry;

        [SerializeField]
        private PhysicsCapsuleGeometry m_GeometryAsset;

        /// <summary>
        /// The capsule geometry that defines this area's size and shape.
        /// </summary>
        public CapsuleGeometry geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        /// <summary>
        /// An optional asset providing the <see cref="geometry">geometry</see>.
        /// </summary>
        public PhysicsCapsuleGeometry geometryAsset
        {
            get => m_GeometryAsset;
            set => m_GeometryAsset = value;
        }

        /// <summary>
        /// The geometry used at runtime, resolved from the asset with the inline value as a fallback.
        /// </summary>
        public CapsuleGeometry activeGeometry => PhysicsGeometry<CapsuleGeometry>.Resolve(m_GeometryAsset, m_Geometry);

        /// <inheritdoc/>
        protected internal override PhysicsAssetBase geometryAssetBase => m_GeometryAsset;

        /// <inheritdoc/>
        protected internal override bool supportsGeometryEditing => true;

        /// <summary>
        /// A missing asset stops resolution outright instead of falling back to m_Geometry. An
        /// asset that was assigned and then lost therefore yields no capsule even when inline
        /// values are set. On false the out value is default.
        /// </summary>
        private bool TryResolveGeometry(Matrix4x4 relative, bool applyScaleRadius, out CapsuleGeometry capsuleGeometry)
        {
            if (PhysicsAssetBase.IsMissing(m_GeometryAsset))
            {
                capsuleGeometry = default;
                return false;
            }
            capsuleGeometry = activeGeometry.Transform(relative, applyScaleRadius);
            // Validity is checked after the matrix is applied, so a capsule that is valid in area
            // space can still be rejected here.
            return capsuleGeometry.isValid;
        }

        /// <inheritdoc/>
        protected override PhysicsShape BuildShape(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition)
        {
            // Returns a default shape instead of calling CreateShape with geometry that failed
            // resolution.
            if (!TryResolveGeometry(relative, applyScaleRadius, out var geometry))
                return default;
            return body.CreateShape(geometry, shapeDefinition);
        }

        /// <inheritdoc/>
        protected override void ApplyGeometryToShape(PhysicsShape physicsShape, Matrix4x4 relative, bool applyScaleRadius)
        {
            // On failure the shape is not written, so it keeps the capsule it had before this
            // update.
            if (TryResolveGeometry(relative, applyScaleRadius, out var geometry))
                physicsShape.capsuleGeometry = geometry;
        }

        /// <inheritdoc/>
        protected override void AddCompositeLayers(PhysicsComposer composer, Matrix4x4 areaToComposer, PhysicsTransform extraTransform,
            PhysicsArea.LayerSettings composite, int order)
        {
            // Uses the area's scaleRadius because this override receives no applyScaleRadius
            // argument. Transforms straight into composer space with areaToComposer, and
            // extraTransform is handed to the composer as given.
            if (TryResolveGeometry(areaToComposer, scaleRadius, out var geometry))
                composer.AddLayer(geometry, extraTransform, composite.operation, order, composite.curveStride, composite.reverseWinding);
        }
    }
}
