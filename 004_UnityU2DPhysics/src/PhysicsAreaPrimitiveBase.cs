/*
 * Keeps a single-shape area's geometry in step with its one physics shape. Shape generation calls
 * the subclass's BuildShape and adds the result only when it is valid. ApplyGeometry first
 * announces the contribution change. Then, if a shape exists and a relative matrix resolves, it
 * writes the new geometry into that existing shape, using the relative matrix combined with the
 * component's own transformation.
 */
using Unity.Collections;
using UnityEngine;

namespace Unity.U2D.Physics
{
    /// <summary>
    /// Shared base for area components whose geometry yields a single physics shape
    /// (for example <see cref="PhysicsAreaSegment"/>).
    /// It owns the one shape a primitive contributes, the rebuild when that geometry changes,
    /// and the shape-targeted geometry refresh.
    /// </summary>
    public abstract class PhysicsAreaPrimitiveBase : PhysicsArea
    {
        private protected PhysicsAreaPrimitiveBase()
        {
        }

        // Builds the shape from the component's geometry, or an invalid shape when the geometry
        // cannot be resolved. Only a valid shape is contributed.
        protected abstract PhysicsShape BuildShape(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition);

        // Refreshes geometry into the already-created shape without creating or removing it.
        protected abstract void ApplyGeometryToShape(PhysicsShape physicsShape, Matrix4x4 relative, bool applyScaleRadius);

        /// <summary>
        /// Sealed so every subclass contributes through BuildShape, which keeps the contribution to
        /// at most one shape per call.
        /// </summary>
        sealed protected override void GenerateShapes(PhysicsBody body, Matrix4x4 relative, bool applyScaleRadius, PhysicsShapeDefinition shapeDefinition, NativeList<PhysicsShape> shapes)
        {
            var shape = BuildShape(body, relative, applyScaleRadius, shapeDefinition);
            if (shape.isValid)
                shapes.Add(shape);
        }

        public override void ApplyGeometry()
        {
            // Raised before the early return, so listeners are told of the change even when no
            // shape exists yet to refresh.
            RaiseContributionChanged();
            if (!hasShapes || !TryGetRelativeMatrix(out var relative))
                return;

            // GenerateShapes adds at most one shape, so index zero is the shape to refresh; the
            // transformation matrix is applied after the relative matrix.
            ApplyGeometryToShape(this[0], relative * transformation.matrix, transformation.scaleRadius);
        }
    }
}
