/*
 * Computes, once per model, the global transform of each IfcLocalPlacement and caches it by entity
 * label. The constructor walks every local placement through GetPlacementTransform, which builds
 * the placement's own matrix with ToMatrix and multiplies it by its parent's transform, recursing
 * upwards and caching each result. GetTransform then reads that cache through the parsing
 * context's PlacementTree. Matrices are built from IFC directions and points, with default axes
 * where directions are absent and orthonormalised otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcParsingContext
{
    /// <summary>
    /// The global transforms of a model's local placements: a placement's own axis placement
    /// followed by the transform of the placement it is relative to (row vectors, p * local *
    /// parent). With adjustWcs and a single root placement, the root is taken as the world
    /// coordinate system, so the model starts at the origin.
    /// </summary>
    internal class BimPlacementTree
    {
        /// <summary>
        /// Global transform by placement label. It is filled completely by the constructor, so
        /// later calls from GetTransform only compute placements that were not among the model's
        /// instances.
        /// </summary>
        private readonly Dictionary<int, XbimMatrix3D> _transforms = new Dictionary<int, XbimMatrix3D>();
        /// <summary>
        /// Labels whose own axis placement is replaced by identity. It holds at most one label, and
        /// only when adjustWcs is set.
        /// </summary>
        private readonly HashSet<int> _wcsRoots = new HashSet<int>();

        public BimPlacementTree(IModel model, bool adjustWcs)
        {
            var placements = model.Instances.OfType<IIfcLocalPlacement>().ToList();
            // With two or more roots none is reset, since no single root can stand for the world
            // coordinate system.
            var roots = placements.Where(p => p.PlacementRelTo == null).ToList();
            if (adjustWcs && roots.Count == 1)
            {
                _wcsRoots.Add(roots[0].EntityLabel);
            }

            foreach (var placement in placements)
            {
                // Each walk starts a fresh visited set, so the cycle guard applies to one parent
                // chain at a time.
                GetPlacementTransform(placement, new HashSet<int>());
            }
        }

        /// <summary>
        /// The transform of the product's placement; a product without a placement, or with a
        /// placement that is not local (grid placements), stays where its geometry is.
        /// </summary>
        public static XbimMatrix3D GetTransform(IIfcProduct product, BimParsingContext context)
        {
            if (product?.ObjectPlacement is IIfcLocalPlacement placement && context.PlacementTree != null)
            {
                return context.PlacementTree.GetPlacementTransform(placement, new HashSet<int>());
            }

            return XbimMatrix3D.Identity;
        }

        /// <summary>
        /// A mapped item's transform: the mapping origin of its representation map, then the
        /// mapping target's transformation; kept in the cache by the item's label.
        /// </summary>
        public static XbimMatrix3D GetMappedTransformation(IIfcMappedItem mappedItem, Dictionary<int, XbimMatrix3D> cache)
        {
            if (cache.TryGetValue(mappedItem.EntityLabel, out var cached))
            {
                return cached;
            }

            var origin = ToMatrix(mappedItem.MappingSource?.MappingOrigin);
            var target = ToMatrix(mappedItem.MappingTarget);
            // Origin first, then target: with row vectors a point is mapped by the origin's
            // matrix, then by the target's. For example, an origin moving by (1,0,0) and a target
            // with scale 2 and zero LocalOrigin send (0,0,0) to (2,0,0).
            var transform = XbimMatrix3D.Multiply(origin, target);
            // The cache is keyed by the mapped item's label, not the map's, so items sharing a
            // representation map each get their own entry.
            cache[mappedItem.EntityLabel] = transform;
            return transform;
        }

        private XbimMatrix3D GetPlacementTransform(IIfcLocalPlacement placement, HashSet<int> visited)
        {
            if (_transforms.TryGetValue(placement.EntityLabel, out var known))
            {
                return known;
            }

            // A placement relative to itself through its parents is placed as a root.
            var local = _wcsRoots.Contains(placement.EntityLabel) ? XbimMatrix3D.Identity : ToMatrix(placement.RelativePlacement);
            var transform = local;
            // Add returns false when the label was already met in this chain. The parent is then
            // not followed, which stops endless recursion, and that placement's local-only matrix
            // is what gets cached.
            if (visited.Add(placement.EntityLabel) && placement.PlacementRelTo is IIfcLocalPlacement parent)
            {
                transform = XbimMatrix3D.Multiply(local, GetPlacementTransform(parent, visited));
            }

            // Parents are cached before their children, because the recursion returns from them
            // first.
            _transforms[placement.EntityLabel] = transform;
            return transform;
        }

        internal static XbimMatrix3D ToMatrix(IIfcAxis2Placement placement)
        {
            switch (placement)
            {
                case IIfcAxis2Placement3D p3:
                {
                    // RefDirection loses its part along z and is then normalised. For example,
                    // Axis (0,0,1) and RefDirection (1,0,1) give dot 1 and x = (1,0,0). The cross
                    // product z × x then yields a right-handed frame.
                    var z = Normalize(Vector(p3.Axis, 0, 0, 1));
                    var refX = Vector(p3.RefDirection, 1, 0, 0);
                    var dot = Dot(refX, z);
                    var x = Normalize((refX.x - dot * z.x, refX.y - dot * z.y, refX.z - dot * z.z));
                    var y = Cross(z, x);
                    var o = Point(p3.Location);
                    // The rows are the x, y and z axes, then the origin, matching the row-vector
                    // convention p * matrix.
                    return new XbimMatrix3D(x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, o.x, o.y, o.z, 1);
                }
                case IIfcAxis2Placement2D p2:
                {
                    var x = Normalize(Vector(p2.RefDirection, 1, 0, 0));
                    var o = Point(p2.Location);
                    // Here y is x turned 90° counterclockwise; RefDirection (0,1) gives y =
                    // (-1,0).
                    return new XbimMatrix3D(x.x, x.y, 0, 0, -x.y, x.x, 0, 0, 0, 0, 1, 0, o.x, o.y, 0, 1);
                }
                default:
                    return XbimMatrix3D.Identity;
            }
        }

        private static XbimMatrix3D ToMatrix(IIfcCartesianTransformationOperator op)
        {
            if (op == null)
            {
                return XbimMatrix3D.Identity;
            }

            var x = Normalize(Vector(op.Axis1, 1, 0, 0));
            var y = Normalize(Vector(op.Axis2, 0, 1, 0));
            // y is recomputed as z × x so the axes are orthogonal even when Axis2 is not
            // perpendicular to Axis1; Axis3 is not read. Scale multiplies the three axis rows but
            // not the origin.
            var z = Normalize(Cross(x, y));
            y = Cross(z, x);
            var s = op.Scale.HasValue ? (double)op.Scale.Value : 1.0;
            var o = Point(op.LocalOrigin);
            return new XbimMatrix3D(x.x * s, x.y * s, x.z * s, 0, y.x * s, y.y * s, y.z * s, 0, z.x * s, z.y * s, z.z * s, 0, o.x, o.y, o.z, 1);
        }

        private static (double x, double y, double z) Vector(IIfcDirection direction, double x, double y, double z)
        {
            if (direction == null)
            {
                return (x, y, z);
            }

            var ratios = direction.DirectionRatios;
            // Missing ratios count as 0, so a two-component direction gets z = 0.
            return (ratios.Count > 0 ? ratios[0] : 0, ratios.Count > 1 ? ratios[1] : 0, ratios.Count > 2 ? ratios[2] : 0);
        }

        private static (double x, double y, double z) Point(IIfcCartesianPoint point)
        {
            if (point == null)
            {
                return (0, 0, 0);
            }

            var c = point.Coordinates;
            return (c.Count > 0 ? c[0] : 0, c.Count > 1 ? c[1] : 0, c.Count > 2 ? c[2] : 0);
        }

        private static double Dot((double x, double y, double z) a, (double x, double y, double z) b) => a.x * b.x + a.y * b.y + a.z * b.z;

        private static (double x, double y, double z) Cross((double x, double y, double z) a, (double x, double y, double z) b) =>
            (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        private static (double x, double y, double z) Normalize((double x, double y, double z) v)
        {
            var length = Math.Sqrt(Dot(v, v));
            // A zero-length vector comes back unchanged instead of being divided by zero, leaving
            // a zero axis.
            return length > 0 ? (v.x / length, v.y / length, v.z / length) : v;
        }
    }
}
