using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimServer.CollisionDetector;
using Welletec.Pilot.BimUtils;
using Xbim.Common.Geometry;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// The BIM parsers' rules that need no geometry kernel: how 075's tessellation creator turns
    /// triangles into a model mesh and which edges it draws, how the collision detector (080)
    /// reads placements and picks candidate pairs by their boxes.
    /// </summary>
    public class BimParsersTests
    {
        // Two triangles sharing the edge 0-2 of the square (0,0,0)-(1,1,0); the second corner of
        // the second triangle is lifted to z = lift, so the shared edge is a crease.
        private static TessellationP Square(double lift, TessellationP tess = null)
        {
            tess ??= new TessellationP(0.0001);
            var points = new[] { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 1, lift) };
            foreach (var p in points)
            {
                tess.IndexedCache[p] = tess._faceVertices2.Count;
                tess._faceVertices2.Add(p);
                tess._normals2.Add(new Vec3(0, 0, 1));
            }
            tess._triangles.Add(new IndexedTriangle { _indices = new[] { 0, 1, 2 } });
            tess._triangles.Add(new IndexedTriangle { _indices = new[] { 0, 2, 3 } });
            return tess;
        }

        private static HashSet<(int, int)> Edges(ModelMesh mesh) =>
            Enumerable.Range(0, mesh.EdgeIndices.Length / 2)
                .Select(i => ((int)Math.Max(mesh.EdgeIndices[i * 2], mesh.EdgeIndices[i * 2 + 1]), (int)Math.Min(mesh.EdgeIndices[i * 2], mesh.EdgeIndices[i * 2 + 1])))
                .ToHashSet();

        [Fact]
        public void MeshTessellationBecomesModelMeshWithBorderAndCreaseEdges()
        {
            var creator = new BimTessellationCreator();
            var flat = Square(0);
            BimTessellationCreator.RestoreEdgesCreatedFromMesh(flat, new TessellationOptimizationParams());
            var mesh = creator.CreateModelMesh2(flat);

            Assert.Equal(12, mesh.Vertices.Length);
            Assert.Equal(new uint[] { 0, 1, 2, 0, 2, 3 }, mesh.Indices);
            // The diagonal of a flat square is not drawn, its four borders are.
            Assert.Equal(new HashSet<(int, int)> { (1, 0), (2, 1), (3, 2), (3, 0) }, Edges(mesh));

            // Folded (about 55 degrees) the diagonal is drawn, unless the simplifier's acute angle is above that.
            var folded = Square(1);
            BimTessellationCreator.RestoreEdgesCreatedFromMesh(folded, new TessellationOptimizationParams());
            Assert.Contains((2, 0), Edges(creator.CreateModelMesh2(folded)));

            var simplified = Square(1);
            BimTessellationCreator.RestoreEdgesCreatedFromMesh(simplified, new TessellationOptimizationParams { EdgesSimplifierEnabled = true, AcuteAngle = 60 });
            Assert.DoesNotContain((2, 0), Edges(creator.CreateModelMesh2(simplified)));
        }

        [Fact]
        public void SolidEdgesKeepOnlyCreasesAboveTheAcuteAngle()
        {
            var tess = Square(1);
            foreach (var edge in new[] { (1, 0), (2, 1), (2, 0), (3, 2), (3, 0) })
                tess.EdgeCache.Add(edge);

            BimTessellationCreator.ReduceAndFillEdgesCreatedFromSolid(tess, new TessellationOptimizationParams { EdgesSimplifierEnabled = true, AcuteAngle = 60 }, true);

            // The crease (about 55 degrees) is under 60 degrees and dropped; border edges stay.
            Assert.Equal(4, tess._lineSegments.Count);
            Assert.DoesNotContain(tess._lineSegments, s => s.Key == (2, 0));
        }

        [Fact]
        public void PointsCloserThanThePrecisionShareOneVertex()
        {
            var tess = new TessellationP(0.001);
            tess.IndexedCache[new Vec3(1, 2, 3)] = 0;

            Assert.True(tess.IndexedCache.ContainsKey(new Vec3(1.0002, 2, 3)));
            Assert.False(tess.IndexedCache.ContainsKey(new Vec3(1.003, 2, 3)));
        }

        [Fact]
        public void TriangulatedMeshEdgesAreDrawnAtBordersAndCreases()
        {
            var mesh = new BimTriangulatedMesh();
            foreach (var p in new[] { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 1, 0) })
                mesh._vertices.Add(new ContourVertex(p));
            BimTriangleEdge[] Triangle(int a, int b, int c) =>
                new[] { new BimTriangleEdge(c, a) { Normal = new Vec3(0, 0, 1) }, new BimTriangleEdge(a, b) { Normal = new Vec3(0, 0, 1) }, new BimTriangleEdge(b, c) { Normal = new Vec3(0, 0, 1) } };
            var first = Triangle(0, 1, 2);
            var second = Triangle(0, 2, 3);
            // The diagonal 2-0 of the first triangle and 0-2 of the second are the same edge, flat.
            first[0].AdjacentEdge = second[1];
            second[1].AdjacentEdge = first[0];
            mesh.Faces[0] = new List<BimTriangleEdge[]> { first, second };

            var tess = new BimTessellationCreator().ConvertBimMeshToTessellationP(mesh, new TessellationOptimizationParams());

            Assert.Equal(6, tess._indicies.Count);
            Assert.Equal(4, tess._lineSegments.Count);
            Assert.DoesNotContain(tess._lineSegments, s => s.Key == (2, 0));
        }

        [Fact]
        public void PlacementArraysReadBackAsTheSameMatrix()
        {
            // The form BimTessellationCreator.MatrixToArray writes: element (row j, column i) at
            // j + 4i, the translation (10, 20, 30) in row 3.
            var placement = new double[] { 1, 0, 0, 10, 0, 1, 0, 20, 0, 0, 1, 30, 0, 0, 0, 1 };

            var kernelMatrix = BimCollissionDetectorUtils.ArrayTransformMatrix(placement);
            Assert.Equal(placement, BimTessellationCreator.MatrixToArray(kernelMatrix));

            var xbimMatrix = BimCollissionDetectorUtils.TArrayTransformMatrix(placement);
            var moved = XbimRect3D.TransformBy(new XbimRect3D(0, 0, 0, 1, 1, 1), xbimMatrix);
            Assert.Equal((10d, 20d, 30d), (moved.X, moved.Y, moved.Z));

            Assert.Equal(XbimMatrix3D.Identity, BimCollissionDetectorUtils.TArrayTransformMatrix(null));
        }

        [Fact]
        public void CandidatesAreTheElementsWhoseBoxesMeet()
        {
            IfcDimensionsSolidStorageItem Item(double x) => new IfcDimensionsSolidStorageItem
            {
                NodeId = new IfcNodeId(Guid.NewGuid(), Guid.Empty),
                Dimensions = new XbimRect3D(x, 0, 0, 1, 1, 1)
            };
            var items = new[] { Item(0), Item(5), Item(10), Item(20) };
            var tree = new BimBVHTree();
            tree.BuildTree(items, null);

            var found = tree.BoxIntersect(BimBVHTree.GetBbox(new XbimRect3D(4.5, 0.5, 0.5, 1, 1, 1))).Select(x => x.Item1).ToList();
            Assert.Equal(new[] { items[1].NodeId }, found);

            // Boxes 0.05 apart meet within the detector's 0.1 margin; 0.3 apart they do not.
            Assert.True(BimCollissionDetectorUtils.IsBBoxInsersects(new XbimRect3D(0, 0, 0, 1, 1, 1), new XbimRect3D(1.05, 0, 0, 1, 1, 1), 0.1));
            Assert.False(BimCollissionDetectorUtils.IsBBoxInsersects(new XbimRect3D(0, 0, 0, 1, 1, 1), new XbimRect3D(1.3, 0, 0, 1, 1, 1), 0.1));
        }
    }
}
