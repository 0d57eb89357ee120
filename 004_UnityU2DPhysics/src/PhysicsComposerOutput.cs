/*
 * Builds physics shapes on a body from the output of a configured composer. Compose applies the
 * settings and then asks the composer for either polygon or chain geometry in temporary memory. It
 * hands that geometry to EmitPolygons or EmitChains, which move it by a matrix, compact away
 * pieces that became invalid, and batch-create shapes that are appended to the caller's list. Each
 * temporary array is disposed by the method that obtained it.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

namespace Unity.U2D.Physics
{
    internal static class PhysicsComposerOutput
    {
        internal static int Compose(PhysicsComposer composer,
            PhysicsAreaComposite.CompositeSettings settings,
            PhysicsBody body, Vector2 vertexScale, Matrix4x4 postTransform,
            PhysicsShapeDefinition definition, NativeList<PhysicsShape> shapes)
        {
            // Settings go onto the composer before either geometry request below, so the geometry
            // produced reflects them.
            settings.Apply(composer);

            // An output type that matches neither case emits nothing, but the rejected count is
            // still returned.
            switch (settings.output)
            {
                case PhysicsAreaComposite.CompositeSettings.OutputType.Polygons:
                {
                    var polygons = composer.CreatePolygonGeometry(vertexScale, Allocator.Temp);

                    // An uncreated array means the composer produced no polygons, so there is
                    // nothing to emit or dispose.
                    if (polygons.IsCreated)
                    {
                        EmitPolygons(polygons, body, postTransform, false, definition, shapes);
                        polygons.Dispose();
                    }
                    break;
                }
                case PhysicsAreaComposite.CompositeSettings.OutputType.Segments:
                {
                    // The joint-side array is not used here, but it is disposed on its own below
                    // whether or not chains were created.
                    var chains = composer.CreateChainGeometry(out var jointSide, vertexScale, Allocator.Temp);

                    if (chains.IsCreated)
                    {
                        EmitChains(chains, body, postTransform, definition, shapes);
                        chains.Dispose();
                    }
                    if (jointSide.IsCreated)
                        jointSide.Dispose();
                    break;
                }
            }

            // This count comes from the composer only; pieces that EmitPolygons or EmitSegments
            // drop after transformation are not included.
            return composer.rejectedGeometryCount;
        }

        // Geometry that becomes invalid after transformation is dropped rather
        // than propagated.
        internal static void EmitPolygons(NativeArray<PolygonGeometry> polygons, PhysicsBody body,
            Matrix4x4 relative, bool scaleRadius,
            PhysicsShapeDefinition definition, NativeList<PhysicsShape> shapes)
        {
            // The transform runs in place, so the caller's array is overwritten with the moved
            // geometry.
            PolygonGeometry.Transform(polygons.AsSpan(), relative, scaleRadius);

            // This is a stable in-place compaction. For validity [true, false, true], slots 0 and
            // 1 end up holding items 0 and 2 and valid is 2. Later slots keep stale data, but the
            // slice below excludes them.
            int valid = 0;
            for (int i = 0; i < polygons.Length; i++)
            {
                if (polygons[i].isValid)
                    polygons[valid++] = polygons[i];
            }
            // When the input is empty or every piece is invalid, no batch call is made and shapes
            // is left unchanged.
            if (valid == 0)
                return;

            // Only the compacted valid prefix is handed to the body.
            var result = body.CreateShapeBatch(polygons.AsReadOnlySpan().Slice(0, valid), definition, Allocator.Temp);

            if (result.IsCreated)
            {
                // New shapes are appended after any entries already in the caller's list, and the
                // temporary batch result is freed once copied.
                shapes.AddRange(result);
                result.Dispose();
            }
        }

        internal static void EmitSegments(NativeArray<ChainSegmentGeometry> segments, PhysicsBody body,
            Matrix4x4 relative, PhysicsShapeDefinition definition, NativeList<PhysicsShape> shapes)
        {
            // Same steps as EmitPolygons: transform in place, compact the valid segments to the
            // front, then batch only that prefix.
            ChainSegmentGeometry.Transform(segments.AsSpan(), relative);

            int valid = 0;
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i].isValid)
                    segments[valid++] = segments[i];
            }
            if (valid == 0)
                return;

            var result = body.CreateShapeBatch(segments.AsReadOnlySpan().Slice(0, valid), definition, Allocator.Temp);

            if (result.IsCreated)
            {
                shapes.AddRange(result);
                result.Dispose();
            }
        }

        internal static void EmitChains(NativeArray<ChainGeometry> chains, PhysicsBody body,
            Matrix4x4 relative, PhysicsShapeDefinition definition, NativeList<PhysicsShape> shapes)
        {
            // Segments from every chain are gathered into one list so a single EmitSegments call
            // creates shapes for all chains. The using block frees the list on every exit,
            // including the early return.
            using (var built = new NativeList<ChainSegmentGeometry>(Allocator.Temp))
            {
                for (int i = 0; i < chains.Length; i++)
                {
                    // Each chain is segmented as a loop with the identity transform; the matrix is
                    // applied later, once, inside EmitSegments.
                    var segments = ChainSegmentGeometry.CreateSegments(chains[i].vertices,
                        PhysicsTransform.identity, true, Allocator.Temp);

                    if (segments.IsCreated)
                    {
                        built.AddRange(segments);
                        segments.Dispose();
                    }
                }

                if (built.IsEmpty)
                    return;

                // EmitSegments takes a NativeArray, so the list is copied into a temporary array
                // that is freed right after.
                var array = built.ToArray(Allocator.Temp);
                EmitSegments(array, body, relative, definition, shapes);
                array.Dispose();
            }
        }
    }
}
