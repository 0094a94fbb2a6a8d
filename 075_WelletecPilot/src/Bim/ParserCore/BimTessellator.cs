/*
 * Converts IFC triangulated face sets, polygonal face sets and faceted breps into half-edge
 * triangle meshes. Each public overload reads a point list and polygons of zero-based point
 * indices, then hands them to CreateMesh. CreateMesh applies the product's compensation shift,
 * cuts each polygon with Triangulate, links twin edges and groups the triangles by face. The
 * MeshCompensationData object is shared and changed: the first mesh of a product that lies far out
 * sets the shift, and every later mesh passed the same object gets that shift too, so all meshes
 * of one product must share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>
    /// Meshes IFC face sets without the geometry kernel: triangulated face sets as given, polygonal
    /// face sets and faceted shells polygon by polygon (each polygon's outer loop cut into
    /// triangles in its own plane). Each face set gives one mesh, moved by the product's mesh
    /// compensation as the kernel solids are, with a new tessellation id and its bounds.
    /// </summary>
    public static class BimTessellator
    {
        public static List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> Mesh(IIfcTriangulatedFaceSet faceSet, IIfcIndexedColourMap colourMap,
            MeshCompensationData meshCompensation, double scale, XbimMatrix3D transform, IMeshGuidGenerator meshGuidGenerator)
        {
            var points = ReadPoints(faceSet.Coordinates);
            // PnIndex values are one-based positions into the coordinate list; null or empty means
            // the coordinate indices point straight at it.
            var pnIndex = faceSet.PnIndex?.Select(i => (int)(long)i.Value).ToList();
            var polygons = faceSet.CoordIndex.Select(t => t.Select(i => PointIndex((int)(long)i.Value, pnIndex)).ToList()).ToList();
            // The triangles of a triangulated set make one face: its vertices are shared between them.
            return new List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> { CreateMesh(points, polygons, meshCompensation, scale, meshGuidGenerator, true) };
        }

        /// <summary>
        /// Unlike the triangulated overload, each face keeps its own face key, so its triangles
        /// stay apart from those of other faces while still sharing vertex indices.
        /// </summary>
        public static List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> Mesh(IIfcPolygonalFaceSet faceSet,
            MeshCompensationData meshCompensation, double scale, XbimMatrix3D transform, IMeshGuidGenerator meshGuidGenerator)
        {
            var points = ReadPoints(faceSet.Coordinates);
            var pnIndex = faceSet.PnIndex?.Select(i => (int)(long)i.Value).ToList();
            var polygons = faceSet.Faces.Select(f => f.CoordIndex.Select(i => PointIndex((int)(long)i.Value, pnIndex)).ToList()).ToList();
            return new List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> { CreateMesh(points, polygons, meshCompensation, scale, meshGuidGenerator) };
        }

        public static List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> Mesh(IIfcFacetedBrep brep,
            MeshCompensationData meshCompensation, double scale, XbimMatrix3D transform, IMeshGuidGenerator meshGuidGenerator)
        {
            return Mesh(new List<IIfcConnectedFaceSet> { brep.Outer }, meshCompensation, scale, transform, meshGuidGenerator);
        }

        /// <summary>
        /// Each connected face set gives its own mesh. Every loop point is appended anew, even when
        /// a point repeats in a later face, so faces never share vertex indices. Edges therefore
        /// pair only within one polygon's triangles.
        /// </summary>
        public static List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>> Mesh(List<IIfcConnectedFaceSet> faceSets,
            MeshCompensationData meshCompensation, double scale, XbimMatrix3D transform, IMeshGuidGenerator meshGuidGenerator)
        {
            var result = new List<Tuple<BimTriangulatedMesh, BimGeometryResultInstance>>();
            foreach (var faceSet in faceSets)
            {
                var points = new List<Vec3>();
                var polygons = new List<List<int>>();
                foreach (var face in faceSet.CfsFaces)
                {
                    // The outer bound, or the first one when none is marked outer.
                    var bound = face.Bounds.OfType<IIfcFaceOuterBound>().FirstOrDefault() ?? face.Bounds.FirstOrDefault();
                    // A face whose chosen bound is not a poly loop adds no polygon, so later
                    // polygons move up and face keys count only kept faces.
                    if (!(bound?.Bound is IIfcPolyLoop loop))
                        continue;
                    var polygon = new List<int>();
                    foreach (var p in loop.Polygon)
                    {
                        polygon.Add(points.Count);
                        points.Add(new Vec3(p.X, p.Y, p.Z));
                    }
                    // A false orientation means the loop runs against the face, and reversing it
                    // gives the winding that the normals and the ear test expect.
                    if (!bound.Orientation)
                        polygon.Reverse();
                    polygons.Add(polygon);
                }
                result.Add(CreateMesh(points, polygons, meshCompensation, scale, meshGuidGenerator));
            }
            return result;
        }

        /// <summary>
        /// Example: index 3 with PnIndex [5, 7, 9] gives 9 - 1 = 8; without PnIndex it gives 2. An
        /// index past the end of PnIndex throws ArgumentOutOfRangeException.
        /// </summary>
        private static int PointIndex(int index, List<int> pnIndex)
        {
            // IFC indices start at 1; PnIndex, when given, maps them into the point list.
            return pnIndex != null && pnIndex.Count > 0 ? pnIndex[index - 1] - 1 : index - 1;
        }

        private static List<Vec3> ReadPoints(IIfcCartesianPointList3D list)
        {
            // Two-dimensional coordinates get Z = 0.
            return list.CoordList.Select(c => new Vec3((double)c[0].Value, (double)c[1].Value, c.Count > 2 ? (double)c[2].Value : 0)).ToList();
        }

        private static Tuple<BimTriangulatedMesh, BimGeometryResultInstance> CreateMesh(List<Vec3> points, List<List<int>> polygons,
            MeshCompensationData meshCompensation, double scale, IMeshGuidGenerator meshGuidGenerator, bool singleFace = false)
        {
            // These bounds are taken before any shift, and bounds.X, .Y and .Z are the minimum
            // corner. Example: minimum corner (3000, 10, 0) at scale 1000 gives 3,000,000 >
            // 2,000,000, so the shift becomes (-3000, -10, 0) and that corner moves to the origin.
            var bounds = GetBounds(points);
            // The same shift as for kernel solids: chosen once a product, when a corner lies beyond
            // 2,000,000 after scaling.
            if (meshCompensation.IsEmpty && points.Count > 0 &&
                (bounds.X * scale > 2000000 || bounds.Y * scale > 2000000 || bounds.Z * scale > 2000000))
            {
                meshCompensation.IsEmpty = false;
                meshCompensation.MeshVertexCompensation = new XbimVector3D(-bounds.X, -bounds.Y, -bounds.Z);
            }

            var shift = meshCompensation.MeshVertexCompensation;
            var mesh = new BimTriangulatedMesh();
            foreach (var p in points)
            {
                mesh._vertices.Add(new ContourVertex(new Vec3(p.X + shift.X, p.Y + shift.Y, p.Z + shift.Z)));
            }

            // Keyed by directed (start, end). An edge pairs with the first unpaired edge that runs
            // the other way, and is then not stored. An edge with no partner is stored under its
            // own direction and waits, so repeated or non-manifold edges pair in the order they
            // arrive.
            var edges = new Dictionary<(int, int), BimTriangleEdge>();
            for (var f = 0; f < polygons.Count; f++)
            {
                var triangles = new List<BimTriangleEdge[]>();
                foreach (var (a, b, c) in Triangulate(mesh._vertices, polygons[f]))
                {
                    // Computed from the shifted positions; a degenerate triangle gets a zero
                    // normal.
                    var normal = TriangleNormal(mesh._vertices[a].Position, mesh._vertices[b].Position, mesh._vertices[c].Position);
                    // Edge i ends at the triangle's i-th corner: c->a, a->b, b->c.
                    var triangle = new[] { new BimTriangleEdge(c, a), new BimTriangleEdge(a, b), new BimTriangleEdge(b, c) };
                    for (var i = 0; i < 3; i++)
                    {
                        triangle[i].Normal = normal;
                        triangle[i].NextEdge = triangle[(i + 1) % 3];
                        var e = triangle[i];
                        if (edges.TryGetValue((e.EndVertexIndex, e.StartVertexIndex), out var other) && other.AdjacentEdge == null)
                        {
                            other.AdjacentEdge = e;
                            e.AdjacentEdge = other;
                        }
                        else
                        {
                            edges[(e.StartVertexIndex, e.EndVertexIndex)] = e;
                        }
                    }
                    triangles.Add(triangle);
                }
                // A polygon with fewer than three usable indices yields no triangles and adds no
                // face, so face keys can have gaps.
                if (triangles.Count == 0)
                    continue;
                // With singleFace, every polygon's triangles are added to key 0; otherwise the key
                // is the polygon's position in the list.
                var key = singleFace ? 0 : f;
                if (mesh.Faces.TryGetValue(key, out var face))
                    face.AddRange(triangles);
                else
                    mesh.Faces[key] = triangles;
            }

            // These bounds come from the shifted vertices, so they are in compensated coordinates,
            // unlike the bounds used for the test above.
            var instance = new BimGeometryResultInstance()
                .WithTessellationId(meshGuidGenerator.GetGuid())
                .WithBounds(GetBounds(mesh._vertices.Select(v => v.Position).ToList()));
            return new Tuple<BimTriangulatedMesh, BimGeometryResultInstance>(mesh, instance);
        }

        /// <summary>
        /// XbimRect3D takes the minimum corner and then the extents. Example: (1,2,3) and (4,0,5)
        /// give corner (1,0,3) and size (3,2,2). An empty list gives a default rectangle.
        /// </summary>
        private static XbimRect3D GetBounds(List<Vec3> points)
        {
            if (points.Count == 0)
                return new XbimRect3D();
            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y), minZ = points.Min(p => p.Z);
            return new XbimRect3D(minX, minY, minZ, points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY, points.Max(p => p.Z) - minZ);
        }

        /// <summary>
        /// The normal is (b-a)×(c-a), so it points to the side from which a, b, c run
        /// counter-clockwise. A zero vector is returned unnormalized.
        /// </summary>
        private static Vec3 TriangleNormal(Vec3 a, Vec3 b, Vec3 c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            var n = new Vec3(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
            if (n.Length > 0)
                Vec3.Normalize(ref n);
            return n;
        }

        /// <summary>
        /// Cuts a polygon into triangles by ear clipping in the plane its Newell normal picks
        /// (the two coordinates other than the normal's largest one).
        /// </summary>
        private static IEnumerable<(int, int, int)> Triangulate(List<ContourVertex> vertices, List<int> polygon)
        {
            // Indices outside the vertex list are dropped, and a closing index equal to the first
            // is removed before the triangle count test.
            var ring = polygon.Where(i => i >= 0 && i < vertices.Count).ToList();
            if (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
                ring.RemoveAt(ring.Count - 1);
            if (ring.Count < 3)
                yield break;
            if (ring.Count == 3)
            {
                yield return (ring[0], ring[1], ring[2]);
                yield break;
            }

            // The Newell sum gives twice the polygon's area vector. Example: the unit square
            // (0,0), (1,0), (1,1), (0,1) in the XY plane gives nz = 2, so it projects to (X, Y).
            // The sign of the largest component picks the coordinate order, so the projected ring
            // always runs counter-clockwise and convex corners have a positive cross value.
            double nx = 0, ny = 0, nz = 0;
            for (var i = 0; i < ring.Count; i++)
            {
                var p = vertices[ring[i]].Position;
                var q = vertices[ring[(i + 1) % ring.Count]].Position;
                nx += (p.Y - q.Y) * (p.Z + q.Z);
                ny += (p.Z - q.Z) * (p.X + q.X);
                nz += (p.X - q.X) * (p.Y + q.Y);
            }
            double ax = Math.Abs(nx), ay = Math.Abs(ny), az = Math.Abs(nz);
            Func<Vec3, (double, double)> project = az >= ax && az >= ay
                ? (nz >= 0 ? v => (v.X, v.Y) : v => (v.Y, v.X))
                : ax >= ay ? (nx >= 0 ? v => (v.Y, v.Z) : v => (v.Z, v.Y))
                : (ny >= 0 ? v => (v.Z, v.X) : v => (v.X, v.Z));

            var left = new List<int>(ring);
            var guard = 0;
            // At most ring.Count² passes, which ends the loop even if clipping cannot make
            // progress.
            while (left.Count > 3 && guard++ < ring.Count * ring.Count)
            {
                var clipped = false;
                for (var i = 0; i < left.Count; i++)
                {
                    // ib is the candidate ear tip, and ia and ic are its neighbours in the
                    // remaining ring.
                    int ia = left[(i + left.Count - 1) % left.Count], ib = left[i], ic = left[(i + 1) % left.Count];
                    var a = project(vertices[ia].Position);
                    var b = project(vertices[ib].Position);
                    var c = project(vertices[ic].Position);
                    // A cross value of zero or less means a reflex or collinear corner in the
                    // counter-clockwise projection, which is not an ear.
                    if (Cross(a, b, c) <= 0)
                        continue;
                    var inside = false;
                    foreach (var j in left)
                    {
                        if (j == ia || j == ib || j == ic)
                            continue;
                        var p = project(vertices[j].Position);
                        // Points on the candidate's edges count as inside, so any touching vertex
                        // also blocks the ear.
                        if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)
                        {
                            inside = true;
                            break;
                        }
                    }
                    if (inside)
                        continue;
                    yield return (ia, ib, ic);
                    // Removing the tip at position i makes ia and ic neighbours for the next pass.
                    left.RemoveAt(i);
                    clipped = true;
                    break;
                }
                // If no ear is found, for example when the ring crosses itself or all its points
                // are collinear, clipping stops and the fan below closes the rest.
                if (!clipped)
                    break;
            }
            // What is left (a triangle, or a degenerate rest) is closed as a fan.
            for (var i = 1; i + 1 < left.Count; i++)
                yield return (left[0], left[i], left[i + 1]);
        }

        /// <summary>
        /// Gives the z value of (b-a)×(c-a). It is positive when a, b, c turn counter-clockwise:
        /// a(0,0), b(1,0), c(0,1) gives 1.
        /// </summary>
        private static double Cross((double x, double y) a, (double x, double y) b, (double x, double y) c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }
    }
}
