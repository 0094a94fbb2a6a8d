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

        [Fact]
        public void A_smaller_element_sharing_a_cell_is_found_where_it_reaches_past_the_larger_one()
        {
            IfcDimensionsSolidStorageItem Item(XbimRect3D box) => new IfcDimensionsSolidStorageItem
            {
                NodeId = new IfcNodeId(Guid.NewGuid(), Guid.Empty),
                Dimensions = box
            };
            // Both boxes centre on (5, 5, 5), so they share a Morton cell; the thin post reaches
            // y = 15, past the block's y = 10.
            var block = Item(new XbimRect3D(0, 0, 0, 10, 10, 10));
            var post = Item(new XbimRect3D(4.5, -5, 4.5, 1, 20, 1));
            var items = new[] { block, post, Item(new XbimRect3D(20, 0, 0, 1, 1, 1)) };
            var tree = new BimBVHTree();
            tree.BuildTree(items, null);

            var found = tree.BoxIntersect(BimBVHTree.GetBbox(new XbimRect3D(4.75, 12.5, 4.75, 0.5, 0.5, 0.5))).Select(x => x.Item1).ToList();
            Assert.Equal(new[] { post.NodeId }, found);
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using System.IO;
    using System.Text;
    using log4net;
    using Welletec.Pilot.Bim.ParserInterfaces;
    using Welletec.Pilot.BimConverters.Core.ServerOperations;
    using Welletec.Pilot.BimServer.ParserCloudPoints;
    using Welletec.Pilot.BimServer.ParserCore;
    using Welletec.Pilot.BimServer.Process;

    /// <summary>
    /// The worker's point cloud job: a LAS file parsed by 055's parser (as 012's point cloud file
    /// processor creates it) into 055's binary point cloud storage, read back with its reader.
    /// </summary>
    public class BimPointCloudParserTests
    {
        // An uncompressed LAS 1.2 file, point format 2 (with colour): a grid of points 0.5 apart,
        // coloured by row.
        private static void WriteLas(string path, int nx, int ny, int nz)
        {
            var count = nx * ny * nz;
            using var bw = new BinaryWriter(File.Create(path));
            bw.Write(Encoding.ASCII.GetBytes("LASF"));
            bw.Write(new byte[20]);                // source id, encoding, GUID
            bw.Write((byte)1); bw.Write((byte)2);   // version 1.2
            bw.Write(new byte[64]);                // system, software
            bw.Write((ushort)1); bw.Write((ushort)2026);
            bw.Write((ushort)227);                 // header size
            bw.Write(227u);                        // offset to points
            bw.Write(0u);                          // variable length records
            bw.Write((byte)2);                     // point data format
            bw.Write((ushort)26);                  // record length
            bw.Write((uint)count);
            bw.Write(new byte[20]);                // points by return
            bw.Write(0.001); bw.Write(0.001); bw.Write(0.001);
            bw.Write(100.0); bw.Write(200.0); bw.Write(10.0);
            bw.Write(100 + (nx - 1) * 0.5); bw.Write(100.0);
            bw.Write(200 + (ny - 1) * 0.5); bw.Write(200.0);
            bw.Write(10 + (nz - 1) * 0.5); bw.Write(10.0);
            for (var x = 0; x < nx; x++)
                for (var y = 0; y < ny; y++)
                    for (var z = 0; z < nz; z++)
                    {
                        bw.Write(x * 500); bw.Write(y * 500); bw.Write(z * 500);
                        bw.Write((ushort)0);
                        bw.Write(new byte[6]);
                        bw.Write((ushort)(x * 3000)); bw.Write((ushort)(y * 6000)); bw.Write((ushort)0xFF00);
                    }
        }

        [Fact]
        public void CountPyramidSplitsOnlyCellsOverTheChunkLimit()
        {
            // A 4 x 4 x 4 count grid (Morton order): 10 points in cell 0, 1 in cell 63.
            var grid = new long[64];
            grid[0] = 10;
            grid[63] = 1;
            var pyramid = LODBuilder.createSumPyramid(grid, 4);
            Assert.Equal(11, pyramid[0][0]);
            Assert.Equal(new long[] { 10, 0, 0, 0, 0, 0, 0, 1 }, pyramid[1]);

            // Over 5 points the root splits; octant 0 (10 points) splits again down to its cell,
            // octant 7 (1 point) stays whole.
            var nodes = LODBuilder.createNodes(pyramid, 5).OrderBy(x => x.name).ToList();
            Assert.Equal(new[] { ("00", 10L), ("7", 1L) }, nodes.Select(x => (x.name, x.numPoints)));
        }

        [Fact]
        public void LasFileBecomesAPointCloudOctree()
        {
            var dir = Directory.CreateTempSubdirectory("pilot-cloud-").FullName;
            try
            {
                var las = Path.Combine(dir, "scan.las");
                var output = Path.Combine(dir, "scan.pcl");
                WriteLas(las, 40, 25, 20);

                var steps = new List<IBimProgressStep>();
                var progress = new BimProgress(x => { lock (steps) steps.Add(x.step); });
                using (var storage = new BinaryPointCloudStorage(output, (_, _, _) => { }))
                {
                    var arguments = new BaseParsingArguments().WithFilePath(las);
                    new BimPointCloudParser().Parse(arguments, new BimDataProvider().WithPointCloudStorage(storage), progress,
                        ProcessUtils.Instance, LogManager.GetLogger(typeof(BimPointCloudParserTests)));
                }

                using var reader = BinaryPointCloudReader.Open(output);
                Assert.Equal(20000UL, reader.FileHeader.NumPoints);
                // More points than a chunk holds: the root keeps a sample, its children the rest.
                Assert.True(reader.Nodes.Count > 1);
                Assert.All(reader.Nodes, n => Assert.True(n.NumPoints > 0));
                Assert.Equal(20000L, reader.Nodes.Sum(n => (long)n.NumPoints));
                // Colour without intensity: three bytes a point after three uint16 coordinates.
                Assert.Equal(9, reader.FileHeader.PointSize);
                var root = reader.FindNodeByIndex(0).Value;
                Assert.True(root.NumPoints > 0);
                Assert.Equal((int)root.NumPoints * 9, reader.ReadNodePayload(root).Length);
                // The box is kept relative to the cloud's centre (109.75, 206, 14.75).
                Assert.Equal(-9.75f, reader.FileHeader.MinPoint[0], 3);
                Assert.Equal(ServerOperationStatus.Completed, steps.Last().Stage);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using System.IO;
    using Welletec.Pilot.Bim.ParserCore;
    using Welletec.Pilot.BimServer.ParserIfc;
    using Xbim.Ifc4.Interfaces;

    /// <summary>
    /// 037's IFC rules that need no model: which schemas the parser takes, and the cache that lets
    /// face sets of the same geometry share one result.
    /// </summary>
    public class BimIfcRulesTests
    {
        private static string SchemaCheck(string schemas)
        {
            var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.ifc");
            File.WriteAllText(path, $"ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION((''),'2;1');\nFILE_SCHEMA(({schemas}));\nENDSEC;\nDATA;\nENDSEC;\nEND-ISO-10303-21;\n");
            try
            {
                return IfcSchemaValidator.GetSchemaVersion(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OnlyKnownIfcSchemasAreParsed()
        {
            Assert.Equal(string.Empty, SchemaCheck("'IFC4'"));
            Assert.Equal(string.Empty, SchemaCheck("'IFC2X3'"));
            Assert.Equal(string.Empty, SchemaCheck("'IFC4X3_ADD2'"));
            Assert.Equal("File cannot be parsed, unsupported IFC schema: IFC5", SchemaCheck("'IFC5'"));
        }

        private abstract class Entity : Xbim.Common.IPersistEntity
        {
            public int EntityLabel => 0;
            public Xbim.Common.IModel Model => null;
            public Xbim.Common.Metadata.ExpressType ExpressType => null;
        }

        private sealed class Point : Entity, IIfcCartesianPoint
        {
            public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
            public double X { get; }
            public double Y { get; }
            public double Z { get; }
            public Xbim.Common.IItemSet<Xbim.Ifc4.MeasureResource.IfcLengthMeasure> Coordinates => null;
        }

        private sealed class PolyLoop : Entity, IIfcPolyLoop
        {
            public Xbim.Common.IItemSet<IIfcCartesianPoint> Polygon { get; init; }
        }

        private sealed class ItemSet<T> : List<T>, Xbim.Common.IItemSet<T>
        {
            public ItemSet(IEnumerable<T> items) : base(items) { }
        }

        private sealed class OtherLoop : Entity, IIfcLoop { }

        private sealed class FaceBound : Entity, IIfcFaceBound
        {
            public IIfcLoop Bound { get; init; }
            public Xbim.Ifc4.MeasureResource.IfcBoolean Orientation => true;
        }

        private sealed class Face : Entity, IIfcFace
        {
            public Xbim.Common.IItemSet<IIfcFaceBound> Bounds { get; init; }
        }

        private sealed class FaceSet : Entity, IIfcConnectedFaceSet
        {
            public Xbim.Common.IItemSet<IIfcFace> CfsFaces { get; init; }
        }

        private static FaceSet Triangle(double shift, IIfcLoop loop = null) => new FaceSet
        {
            CfsFaces = new ItemSet<IIfcFace>(new[]
            {
                new Face { Bounds = new ItemSet<IIfcFaceBound>(new[] { new FaceBound { Bound = loop ?? new PolyLoop { Polygon = new ItemSet<IIfcCartesianPoint>(new[] { new Point(shift, 0, 0), new Point(1, 0, 0), new Point(0, 1, 0) }) } } }) }
            })
        };

        [Fact]
        public void FaceSetsOfTheSameGeometryShareOneResult()
        {
            var cache = new GeometryResultCache();
            var created = 0;
            Func<BimGeometryResult> create = () => { created++; return new BimGeometryResult(); };

            var first = cache.GetOrCreate(Triangle(0), create);
            // Coordinates equal to six decimals are the same geometry.
            Assert.Same(first, cache.GetOrCreate(Triangle(0.0000001), create));
            Assert.NotSame(first, cache.GetOrCreate(Triangle(0.5), create));
            // A bound that is not a poly loop is never cached.
            cache.GetOrCreate(Triangle(0, new OtherLoop()), create);
            cache.GetOrCreate(Triangle(0, new OtherLoop()), create);
            Assert.Equal(4, created);
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using System.ComponentModel.Composition.Hosting;
    using Welletec.Pilot.BimConverters.Core;
    using Welletec.Pilot.DataClasses;

    /// <summary>014: the Revit-to-IFC converter plug-in as a MEF host finds it.</summary>
    public class RevitToIfcConverterTests
    {
        [Fact]
        public void ConverterIsExportedForRevitFilesAndReportsRevitMissing()
        {
            using var container = new CompositionContainer(new TypeCatalog(typeof(RevitToIfcConverter.RevitToIfcConverter)));
            var converter = Assert.Single(container.GetExportedValues<IConverterToIfc>());

            Assert.Equal(new[] { (ChangeType.Create, ".rvt"), (ChangeType.Update, ".rvt") },
                converter.Rules.Select(r => (r.ChangeType, r.FileExtension)));
            // Revit is not installed here, so a host does not initialise the converter.
            Assert.False(converter.IsConverterInstalled());
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using Welletec.Pilot.Bim.ParserIfc.IfcParsingContext;
    using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
    using Xbim.Common;
    using Xbim.Ifc4.Interfaces;
    using Xbim.Ifc4.MeasureResource;

    /// <summary>037's property unit codes: the unit kind in the high byte, the SI prefix's power of ten in the low byte.</summary>
    public class BimIfcUnitsTests
    {
        [Fact]
        public void PropertyUnitCodesFollowTheProjectsUnits()
        {
            // the project's units as an IFC file states them, read through the Xbim stand-in's STEP reader
            using var model = Xbim.Ifc.IfcStore.Open(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "ISO-10303-21;HEADER;FILE_SCHEMA(('IFC4'));ENDSEC;DATA;\n" +
                "#1=IFCPROJECT('0YvctVUKr0kugbFTf53O9L',$,'P',$,$,$,$,$,#2);\n" +
                "#2=IFCUNITASSIGNMENT((#3,#4,#5,#6));\n" +
                "#3=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);\n#4=IFCSIUNIT(*,.FREQUENCYUNIT.,$,.HERTZ.);\n" +
                "#5=IFCCONVERSIONBASEDUNIT(#7,.AREAUNIT.,'square foot',#8);\n#6=IFCDERIVEDUNIT((),.ROTATIONALFREQUENCYUNIT.,$);\n" +
                "ENDSEC;END-ISO-10303-21;")));
            var context = new BimPropertyUnitsContext(model.Instances.FirstOrDefault<IIfcProject>());

            // millimetre: metre with -3 in the low byte (0xFD)
            Assert.Equal((short)(((short)BimUnit.Metre << 8) | 0xFD), context.GetUnitByTypeName("IfcPositiveLengthMeasure"));
            Assert.Equal((short)((short)BimUnit.SquareFoot << 8), context.GetUnitByTypeName("IfcAreaMeasure"));
            // the named frequency unit is found before the derived one of the same measure
            Assert.Equal((short)((short)BimUnit.Hertz << 8), context.GetUnitByTypeName("IfcFrequencyMeasure"));
            Assert.Equal((short)((short)BimUnit.RotationalFrequency << 8), context.GetDerivedUnitByType(IfcDerivedUnitEnum.ROTATIONALFREQUENCYUNIT));
            Assert.Equal(0, context.GetUnitByTypeName("IfcVolumeMeasure"));
            Assert.Equal(BimUnit.None, BimUnitHelper.getUnit("furlong"));
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using Welletec.Pilot.BimServer.ParserIfc;
    using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep;
    using Xbim.Common;
    using Xbim.Ifc4.Interfaces;
    using Xbim.Ifc4.MeasureResource;

    /// <summary>037's polygonal face sets: face indices go through PnIndex; a face of fewer than three points fails the shell.</summary>
    public class BimIfcPolygonalFaceSetTests
    {
        [Fact]
        public void DegenerateFaceFailsTheShellAfterIndexingThroughPnIndex()
        {
            var faceSet = new FaceSet
            {
                Coordinates = new PointList { CoordList = Set<IItemSet<IfcLengthMeasure>>(Set<IfcLengthMeasure>(0, 0, 0), Set<IfcLengthMeasure>(1, 0, 0)) },
                // face index 3 reads PnIndex[2] = 2, the second point; read directly it would be past the two points
                PnIndex = Set<IfcPositiveInteger>(2, 1, 2),
                Faces = Set<IIfcIndexedPolygonalFace>(new Face { CoordIndex = Set<IfcPositiveInteger>(3, 1) })
            };
            var errors = new List<Enum>();

            var shell = new BimIfcShellByIfcPolygonalFaceSetFactory(log4net.LogManager.GetLogger(typeof(BimIfcPolygonalFaceSetTests)), errors, 1e-5)
                .CreateBimShellData(faceSet);

            Assert.Null(shell);
            Assert.Equal(new Enum[] { PilotSpecialErrorCodes.FailedToCreateEdgeOfBrepFaceError }, errors);
        }

        private static ItemSet<T> Set<T>(params T[] items) => new ItemSet<T>(items);

        private sealed class ItemSet<T> : List<T>, IItemSet<T>
        {
            public ItemSet(IEnumerable<T> items) : base(items) { }
        }

        private abstract class Entity : IPersistEntity
        {
            public int EntityLabel => 1;
            public IModel Model => null;
            public Xbim.Common.Metadata.ExpressType ExpressType => null;
        }

        private sealed class PointList : Entity, IIfcCartesianPointList3D
        {
            public IItemSet<IItemSet<IfcLengthMeasure>> CoordList { get; init; }
        }

        private sealed class Face : Entity, IIfcIndexedPolygonalFace
        {
            public IItemSet<IfcPositiveInteger> CoordIndex { get; init; }
        }

        private sealed class FaceSet : Entity, IIfcPolygonalFaceSet
        {
            public IIfcCartesianPointList3D Coordinates { get; init; }
            public IItemSet<IIfcIndexedPolygonalFace> Faces { get; init; }
            public IItemSet<IfcPositiveInteger> PnIndex { get; init; }
            public IfcBoolean? Closed => null;
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using Welletec.Pilot.Bim.ParserInterfaces;
    using Welletec.Pilot.BimServer.ParserCore;
    using Welletec.Pilot.BimServer.Process.Data;
    using Welletec.Pilot.BimServer.Process.FileProcessors;
    using Welletec.Pilot.BimServer.Process.ObjectCreate;
    using Welletec.Pilot.BimUtils.Database;
    using Welletec.Pilot.BimServer.Process;
    using Welletec.Pilot.Bim.ParserIfc.IfcStyling;
    using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
    using Welletec.Pilot.BimConverters.Core.ServerOperations;
    using Welletec.Pilot.Bim.Search.SDK.Builders;
    using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
    using Welletec.Pilot.Bim.Search.SDK.Serialization;
    using Welletec.Pilot.Bim.Search.SDK.Services;
    using System.IO;

    /// <summary>
    /// 037's IFC parser as the worker creates it (012's parser factory) on a small IFC file
    /// (Data/house.ifc), writing into the worker's model part database (its model part builder).
    /// </summary>
    public class BimIfcParserTests : IDisposable
    {
        private readonly List<string> _folders = new List<string>();

        public void Dispose() => _folders.ForEach(f => Directory.Delete(f, true));

        private string NewFolder()
        {
            _folders.Add(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"ifc-{Guid.NewGuid()}")).FullName);
            return _folders.Last();
        }

        private static readonly string House = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "house.ifc"));

        private (List<IfcNode> nodes, ModelPartDatabaseReader reader, List<IBimProgressStep> steps, string folder) Parse(string ifc, string previous = null)
        {
            var folder = NewFolder();
            var path = Path.Combine(folder, "house.ifc");
            File.WriteAllText(path, ifc);
            var previousPath = Path.Combine(folder, "previous.ifc");
            if (previous != null)
                File.WriteAllText(previousPath, previous);
            var builder = new ModelPartBuilder(null, new FileChangeInfo { FileName = "house.ifc" }, null, new FileStorageProvider(folder, new FileLoader(null)), true);
            var steps = new List<IBimProgressStep>();
            using (var storage = builder.CreateBimDatabaseFile(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc)))
            using (var parser = new BimParserFactory().GetIfcParser())
            {
                storage.InitTransaction();
                var arguments = new IfcParsingArguments().WithFilePath(path).WithPreviousFilePath(previousPath).WithRevision(storage.BmTimestamp).WithModelPartId(Guid.NewGuid())
                    .WithModelPartName("House").WithIndexDirectory(Path.Combine(folder, "index"));
                var progress = new BimProgress(x => steps.Add(x.step));
                var logger = log4net.LogManager.GetLogger(typeof(BimIfcParserTests));
                if (previous == null)
                    parser.Parse(arguments, new BimDataProvider().WithBMStorage(storage), progress, null, logger);
                else
                    parser.ParseDelta(arguments, new BimDataProvider().WithBMStorage(storage), progress, null, logger);
            }

            var reader = new ModelPartDatabaseReader(Directory.GetFiles(folder, "*.bm").Single(), null);
            return (reader.GetAllNodes().ToList(), reader, steps, folder);
        }

        [Fact]
        public void IfcFileBecomesTheModelPartsNodesWithTheirHierarchyAndProperties()
        {
            var (nodes, reader, steps, folder) = Parse(House);
            using (reader)
            {
                Guid Id(string ifcGuid) => IfcGuid.FromIfcGuid(ifcGuid);
                var byId = nodes.ToDictionary(n => n.Guid);
                Assert.Equal(Guid.Empty, byId[Id("2O2Fr$t4X7Zf8NOew3FLOH")].ParentGuid);
                // project > site > building > storey > wall
                Assert.Equal(Id("2O2Fr$t4X7Zf8NOew3FLOH"), byId[Id("1kTvXnbbzCWw8lcMd1dR4o")].ParentGuid);
                Assert.Equal(Id("1kTvXnbbzCWw8lcMd1dR4o"), byId[Id("0yf_M5JZv9QQXly4dq_zvI")].ParentGuid);
                Assert.Equal(Id("0yf_M5JZv9QQXly4dq_zvI"), byId[Id("3Hr4SxsFP3xheTD5Tt0Xy8")].ParentGuid);
                var wall = byId[Id("2XQ$n5SLP5MBLyL442paFx")];
                Assert.Equal(Id("3Hr4SxsFP3xheTD5Tt0Xy8"), wall.ParentGuid);
                Assert.Equal(("Wall 1", "IFCWALL"), (wall.Name, wall.Type));

                var attributes = reader.GetIfcNodeAttributes(wall.Guid, wall.Revision);
                var pset = attributes.Single(s => s.Name == "Pset_WallCommon");
                Assert.Equal("F90", pset.Properties.Single(p => p.Name == "FireRating").Value.Value);
                Assert.Equal(true, pset.Properties.Single(p => p.Name == "IsExternal").Value.Value);
                // the context indexed the elements for search in the folder the file processor names
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "index"), "*.indexbm2"));
                Assert.Contains(steps, s => s.Stage == ServerOperationStatus.MeshCreate && s.Progress == 100);
            }
        }

        /// <summary>
        /// The wall's IFC boolean IsExternal is indexed as a Boolean, so a Boolean condition of a
        /// search set (as the viewer and the IDS checks build them) finds the wall.
        /// </summary>
        [Fact]
        public void ABooleanPropertyOfTheIndexIsFoundByABooleanCondition()
        {
            var (nodes, reader, _, folder) = Parse(House);
            reader.Dispose();
            var index = Directory.GetFiles(Path.Combine(folder, "index"), "*.indexbm2").Single();
            var modelPartId = Guid.Parse(Path.GetFileNameWithoutExtension(index));
            var searchSet = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.And)
                .AddExpressions(ModelSearchExpressionsBuilder.CreateBuilder().AddExpression(
                    ModelProperty.WithName("IsExternal", "Pset_WallCommon", PropertyDataType.Boolean).EqualTo(true)))
                .Build();

            using var search = SearchIndexReaderService.GetSearchIndexService(new Dictionary<Guid, string> { { modelPartId, index } });
            var found = search.Search(searchSet, 100).Select(r => r.GlobalIdReadable).ToList();

            Assert.Equal(new[] { IfcGuid.FromIfcGuid("2XQ$n5SLP5MBLyL442paFx") }, found);
        }

        /// <summary>
        /// The model checker and the collision detector read an element's type back from the index
        /// by its entity name: the wall is an IfcWall, not the default proxy.
        /// </summary>
        [Fact]
        public void AnElementsTypeIsReadBackFromTheIndex()
        {
            var (_, reader, _, folder) = Parse(House);
            reader.Dispose();
            var index = Directory.GetFiles(Path.Combine(folder, "index"), "*.indexbm2").Single();

            var reader2 = new Welletec.Pilot.BimServer.Process.ModelSearchService.ModelPartNodeInfoReader(index);
            try
            {
                var wall = reader2.GetNodeInfo()[IfcGuid.FromIfcGuid("2XQ$n5SLP5MBLyL442paFx")];
                Assert.Equal((int)IfcType.IfcWall, wall.IfcType);
            }
            finally
            {
                reader2.Dispose();
            }
        }

        [Fact]
        public void ADeltaParseWritesOnlyTheChangedProducts()
        {
            var changed = House.Replace("IFCLABEL('F90')", "IFCLABEL('F120')");
            var (nodes, reader, _, _) = Parse(changed, House);
            using (reader)
            {
                // the project (its units compare by value) and the spatial structure are unchanged; the wall's property changed
                var node = Assert.Single(nodes);
                Assert.Equal("Wall 1", node.Name);
                Assert.Equal("F120", reader.GetIfcNodeAttributes(node.Guid, node.Revision)
                    .Single(s => s.Name == "Pset_WallCommon").Properties.Single(p => p.Name == "FireRating").Value.Value);
            }
        }

        /// <summary>A product whose geometry differs only in a list of values (its extrusion's direction ratios) is changed.</summary>
        [Fact]
        public void ADeltaParseWritesAProductWhoseDirectionRatiosChanged()
        {
            var (nodes, reader, _, _) = Parse(House.Replace("#53=IFCDIRECTION((0.,0.,1.));", "#53=IFCDIRECTION((0.,1.,1.));"), House);
            using (reader)
                Assert.Equal("Wall 1", Assert.Single(nodes).Name);
        }

        /// <summary>The fourth component of a site's latitude counts millionths of a second.</summary>
        [Fact]
        public void ASitesLatitudeReadsItsFourthComponentAsMillionthsOfASecond()
        {
            var (nodes, reader, _, _) = Parse(House.Replace("(55,45,0,0)", "(55,45,0,500000)"));
            using (reader)
            {
                var site = nodes.Single(n => n.Guid == IfcGuid.FromIfcGuid("1kTvXnbbzCWw8lcMd1dR4o"));
                var latitude = reader.GetIfcNodeAttributes(site.Guid, site.Revision)
                    .SelectMany(s => s.Properties).Single(p => p.Name == "RefLatitude");
                Assert.Equal(55.75 + 0.5 / 3600, Convert.ToDouble(latitude.Value.Value), 6);
            }
        }

        /// <summary>A material profile without a name or a material (both optional) leaves the file parsed.</summary>
        [Fact]
        public void AMaterialProfileWithoutNameOrMaterialIsParsed()
        {
            var (nodes, reader, _, _) = Parse(House.Replace("#90=IFCMATERIAL('Brick',$,$);", "#90=IFCMATERIAL('Brick',$,$);\n#92=IFCMATERIALPROFILE($,$,$,#52,$,$);"));
            using (reader)
                Assert.Contains(nodes, n => n.Name == "Wall 1");
        }

        /// <summary>
        /// A trapezium profile without its optional Position is built at the profile's origin, as
        /// the wall's rectangle without one is: both contours go to the kernel (a stand-in here,
        /// which refuses them alike).
        /// </summary>
        [Fact]
        public void ATrapeziumProfileWithoutPositionIsBuiltLikeARectangle()
        {
            var path = Path.Combine(NewFolder(), "house.ifc");
            File.WriteAllText(path, House.Replace("#53=IFCDIRECTION((0.,0.,1.));",
                "#53=IFCDIRECTION((0.,0.,1.));\n#56=IFCTRAPEZIUMPROFILEDEF(.AREA.,$,$,4000.,3000.,200.,500.);"));
            using var model = Xbim.Ifc.IfcStore.Open(path);
            Exception Build(int label) => Record.Exception(() => Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types.IfcProfileConverter.convProfile(
                (Xbim.Ifc4.Interfaces.IIfcProfileDef)model.Instances[label], new Net.MbPlacement3D(), null));

            var rectangle = Build(52);
            Assert.IsType<NotSupportedException>(rectangle);
            Assert.Equal(rectangle.Message, Build(56)?.Message);
        }

        /// <summary>The errors the file processor reports for a file the parser cannot take.</summary>
        [Theory]
        [InlineData("'IFC5'", "#1=IFCWALL('2XQ$n5SLP5MBLyL442paFx',$,'W',$,$,$,$,$,$);", "File cannot be parsed, unsupported IFC schema: IFC5")]
        [InlineData("'IFC4'", "#1=IFCWALL('2XQ$n5SLP5MBLyL442paFx',$,'W',$,$,$,$,$,$);", "IfcProject is missing")]
        public void AFileThatCannotBeParsedFailsWithTheReason(string schema, string data, string reason)
        {
            var ifc = $"ISO-10303-21;HEADER;FILE_SCHEMA(({schema}));ENDSEC;DATA;{data}ENDSEC;END-ISO-10303-21;";
            Assert.Equal(reason, Assert.ThrowsAny<Exception>(() => Parse(ifc)).Message);
        }

        /// <summary>
        /// The parsing context's placement tree (the single root placement is the world system,
        /// children compose with their parents) and style resolution (a styled item's surface
        /// colour, else the type's standard colour).
        /// </summary>
        [Fact]
        public void PlacementsComposeAndStylesColourTheProducts()
        {
            var path = Path.Combine(NewFolder(), "house.ifc");
            File.WriteAllText(path, House.Replace("#21=IFCLOCALPLACEMENT($,#6);", "#21=IFCLOCALPLACEMENT($,#23);"));
            using var model = Xbim.Ifc.IfcStore.Open(path);
            using var context = new BimParsingContext(model, new IfcParsingArguments(), log4net.LogManager.GetLogger(typeof(BimIfcParserTests)));
            Assert.True(context.Initialize(true, new OptimizationParams(), out _));
            var wall = context.GetProductById(50);

            // the site's own placement (1000, 2000) is the world system; building +1000/+2000, storey +3000
            var transform = context.GetRepresentationTransform((54, -1), wall);
            Assert.Equal((1000d, 2000d, 3000d), (transform.OffsetX, transform.OffsetY, transform.OffsetZ));
            // a millimetre model: one millimetre a model unit
            Assert.Equal(1, context.GetScaleFactor(), 6);
            Assert.Equal(0xCC3333FFu, context.GetIfcColor(54, wall));
            Assert.Equal(BimIfcColors.GetStandardColor("IFCSITE").ToUint(), context.GetIfcColor(0, context.GetProductById(20)));
        }
    }
}

namespace Welletec.Pilot.Tests
{
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;
    using Welletec.Pilot.BimConverters.Core.ServerOperations;
    using Welletec.Pilot.BimServer.ParserCore.Data;
    using Welletec.Pilot.BimServer.Process;
    using Welletec.Pilot.BimServer.Process.BimServerManager;
    using Welletec.Pilot.BimServer.Process.CollisionDetector;
    using Welletec.Pilot.BimServer.Process.Data;
    using Welletec.Pilot.BimUtils.SettingsData;
    using Welletec.Pilot.DataClasses;

    /// <summary>
    /// The collision detector (080) as the worker runs it: its stages go through 012's detection
    /// context to 012's CollisionDetector, which sets them on the operation (the worker's journal
    /// file) and on the collision journal. The journal's object in Pilot and the model parts'
    /// solid storages are the outside data here.
    /// </summary>
    public class BimCollisionDetectionTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cd-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private sealed class NoCallback : IBimOperationsCallback
        {
            public void OnServerOperationsChanged() { }
        }

        /// <summary>The collision journal in Pilot: records what the detector writes to it.</summary>
        private sealed class Journal : ICollisionModifier
        {
            public readonly List<ServerOperationStatus> States = new List<ServerOperationStatus>();
            public readonly List<(int total, int processed)> Progress = new List<(int, int)>();
            public string Error;
            public Action<ServerOperationStatus> Writing;
            public bool UpdateState(Guid journalId, ServerOperationStatus state) { Writing?.Invoke(state); States.Add(state); return true; }
            public bool UpdateProgress(Guid journalId, int total, int processed, int issuesFound) { Progress.Add((total, processed)); return true; }
            public void SetError(Guid journalId, string errorText)
            {
                // as 012's CollisionModifier: an error puts the journal in the Error state
                if (errorText != null)
                    UpdateState(journalId, ServerOperationStatus.Error);
                Error = errorText;
            }
            public Task ApplyAsync() => Task.CompletedTask;
            public void UpdateResults(Guid journalId, ICollisionResults result, bool createSnapshot) => throw new NotSupportedException();
            public bool SetOperationId(Guid journalId, Guid operationId) => false;
            public bool SetTotalIssuesCount(Guid journalId, int issuesCount) => throw new NotSupportedException();
            public bool SetUpdated(Guid journalId, DateTime updated) => throw new NotSupportedException();
            public ICollisionResults GetResults(Guid journalId, out bool needToCreateSnapshot) => throw new NotSupportedException();
        }

        /// <summary>The worker's data source: only the collision journal's modifier is used.</summary>
        public class DataSourceProxy : DispatchProxy
        {
            internal ICollisionModifier Journal;
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IDataSource.GetCollisionResultsModifier) ? Journal : throw new NotSupportedException(targetMethod.Name);
        }

        /// <summary>A model part's solid storage: the elements' boxes, no readable geometry.</summary>
        public class SolidStorageProxy : DispatchProxy
        {
            internal List<SolidStorageItem> Nodes;
            private Guid _modelPartId;
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
            {
                nameof(IBimSolidStorage.GetModelPartId) => _modelPartId,
                "get_IsBroken" => false,
                "get_DatabaseFileName" => string.Empty,
                nameof(IBimSolidStorage.GetSolidNodes) => Nodes,
                nameof(IBimSolidStorage.GetPrecision) => 1E-6,
                nameof(IBimSolidStorage.GetModelPartPlacement) => ModelPartPlacement.EmptyModelPartPlacement(),
                nameof(IBimSolidStorage.SetModelPartId) => _modelPartId = (Guid)args[0],
                _ => throw new NotSupportedException(targetMethod.Name)
            };
        }

        /// <summary>The coordination model service of a journal whose model parts are not found.</summary>
        public class NoModelPartsProxy : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(ICoordinationModelService.GetAllModelParts) ? null : throw new NotSupportedException(targetMethod.Name);
        }

        private sealed class Storages : IBimSolidStorageFactory
        {
            public IBimSolidStorage Storage;
            public IBimSolidStorage GetBimSolidStorage(Guid modelPartId) => Storage;
            public IBimSolidStorage NewBimSolidStorage() => throw new NotSupportedException();
            public IBimSolidStorage NewBimSolidStorage(Guid modelPartId) => throw new NotSupportedException();
        }

        private sealed class Sides : IBimCollisionDetectorSearchHelper
        {
            public HashSet<IfcNodeId> Left, Right;
            private int _calls;
            public HashSet<IfcNodeId> GetSearchResult(List<INObject> sources, bool includeDescendants) => _calls++ == 0 ? Left : Right;
        }

        private static byte[] Box(double x)
        {
            using var ms = new MemoryStream();
            using var bw = new BinaryWriter(ms);
            foreach (var v in new[] { x, 0, 0, 1, 1, 1 })
                bw.Write(v);
            return ms.ToArray();
        }

        [Fact]
        public void The_box_phase_finds_the_overlapping_pair_and_the_stages_do_not_cancel_the_run()
        {
            var modelPart = Guid.NewGuid();
            var (wall, beam, far) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            SolidStorageItem Node(Guid id, double x) => new SolidStorageItem
            {
                NodeId = id, TessellationId = Guid.NewGuid(), NodeType = (int)IfcType.IfcWall, Bounds = Box(x),
                Transformation = XbimMatrix3D.Identity.ToArray(true)
            };
            var storage = DispatchProxy.Create<IBimSolidStorage, SolidStorageProxy>();
            ((SolidStorageProxy)(object)storage).Nodes = new List<SolidStorageItem> { Node(wall, 0), Node(beam, 0.5), Node(far, 10) };
            var journal = new Journal();
            var dataSource = DispatchProxy.Create<IDataSource, DataSourceProxy>();
            ((DataSourceProxy)(object)dataSource).Journal = journal;

            using var operations = new ServerOperationDatabase(Path.Combine(_folder, "pbimjournal.dbp"), null, null);
            var manager = new ServerOperationsManager(operations, new NoCallback());
            var operation = manager.CreateOperation(Guid.NewGuid(), 1, "journal", Guid.NewGuid(), ProcessType.CollisionsDetection);
            var stateUpdate = new CollisionDetector(dataSource, manager, null, null, null, null);
            var journalId = Guid.NewGuid();
            var context = new CollisionDetectionContext(journalId, stateUpdate, manager, operation, new ServiceSettings().ToDefault());
            var sides = new Sides
            {
                Left = new HashSet<IfcNodeId> { new IfcNodeId(wall, modelPart) },
                Right = new HashSet<IfcNodeId> { new IfcNodeId(beam, modelPart), new IfcNodeId(far, modelPart) }
            };

            using var detector = new BimCollisionDetector(new CollisionDetectorParams(), new Storages { Storage = storage }, sides);
            var parts = detector.DetectCollision(new BimCollissionDetectorArguments().WithContext(context).WithDispose(false));

            Assert.Equal(new[] { modelPart }, parts);
            Assert.Equal(new[] { ServerOperationStatus.BuildingSolids, ServerOperationStatus.BuildingTree, ServerOperationStatus.BuildingTree, ServerOperationStatus.Detection }, journal.States);
            // one candidate pair (wall and beam; the far element's box meets neither), checked
            Assert.Equal((1, 0), journal.Progress[^2]);
            Assert.Equal((1, 1), journal.Progress[^1]);
            Assert.Null(journal.Error);
            Assert.Equal(ServerOperationStatus.Detection, manager.GetOperation(operation.GetOperationId()).Status);
            Assert.False(manager.IsOperationCancellationRequested(operation.GetOperationId()));
        }

        [Fact]
        public void A_running_operation_that_the_user_cancels_is_seen_as_cancelled()
        {
            using var operations = new ServerOperationDatabase(Path.Combine(_folder, "pbimjournal.dbp"), null, null);
            var manager = new ServerOperationsManager(operations, new NoCallback());
            var operation = manager.CreateOperation(Guid.NewGuid(), 1, "journal", Guid.NewGuid(), ProcessType.CollisionsDetection);
            operation.ChangeStatus(ServerOperationStatus.Processing);

            manager.RequestCancelOperation(operation.GetOperationId());

            Assert.True(manager.IsOperationCancellationRequested(operation.GetOperationId()));
        }

        /// <summary>
        /// A detection that a worker thread ends (here with an error: the journal's model parts are
        /// not found) before the journal has taken its Queued state keeps its end state.
        /// </summary>
        [Fact]
        public void A_detection_that_ends_before_the_queued_state_is_written_keeps_its_end_state()
        {
            var journal = new Journal();
            // the journal takes its Queued state slowly, after the worker has had time to end
            journal.Writing = state =>
            {
                if (state == ServerOperationStatus.Queued)
                    System.Threading.SpinWait.SpinUntil(() => journal.Error != null, 1000);
            };
            var dataSource = DispatchProxy.Create<IDataSource, DataSourceProxy>();
            ((DataSourceProxy)(object)dataSource).Journal = journal;
            using var operations = new ServerOperationDatabase(Path.Combine(_folder, "pbimjournal.dbp"), null, null);
            var manager = new ServerOperationsManager(operations, new NoCallback());
            var detector = new CollisionDetector(dataSource, manager, null, null, DispatchProxy.Create<ICoordinationModelService, NoModelPartsProxy>(), null);
            using var queue = new CollisionDetectorQueue(detector, 1, log4net.LogManager.GetLogger(typeof(BimCollisionDetectionTests)), manager);

            var operationId = queue.DetectCollisions(Guid.NewGuid(), new List<Guid> { Guid.NewGuid() }, new List<Guid> { Guid.NewGuid() }, 1);

            Assert.True(System.Threading.SpinWait.SpinUntil(() => journal.Error != null, 10000));
            Assert.Equal(ServerOperationStatus.Error, journal.States.Last());
            Assert.Equal(ServerOperationStatus.Error, manager.GetOperation(operationId).Status);
        }

        private static Collision Clash(Guid modelPart, int reference, double volume) => new Collision
        {
            Id = Guid.NewGuid(), DateUtc = DateTime.UtcNow, StateId = Guid.NewGuid(), Mesh = new ModelMesh(), Counter = "1", Volume = volume,
            FirstElementId = new IfcNodeId(Guid.NewGuid(), modelPart), SecondElementId = new IfcNodeId(Guid.NewGuid(), modelPart),
            FirstType = "IfcWall", SecondType = "IfcBeam", FirstModelPartReference = reference, SecondModelPartReference = reference
        };

        /// <summary>
        /// The journal file as the viewer pages it: one reader answers a second page request, and
        /// a model part written without a reference after one written with reference 0 keeps its
        /// own id.
        /// </summary>
        [Fact]
        public void A_journal_file_answers_a_second_page_and_keeps_each_model_part()
        {
            var (partA, partB) = (Guid.NewGuid(), Guid.NewGuid());
            var file = Path.Combine(_folder, "journal.dbp");
            using (var writer = new Welletec.Pilot.BimUtils.CollisionDetector.CollisionDetectorWriter(file))
            {
                writer.InsertOrUpdate(Clash(partA, 0, 1));
                writer.InsertOrUpdate(Clash(partB, -1, 2));
                writer.BuildRelations();
            }

            using var reader = new Welletec.Pilot.BimUtils.CollisionDetector.CollisionDetectorReader(file);
            var request = new Welletec.Pilot.BimUtils.CollisionDetector.JournalRequest { Count = 1, PropertyName = Welletec.Pilot.BimUtils.CollisionDetector.SortingPropertyName.Volume };
            Assert.Equal(partA, Assert.Single(reader.GetResults(request)).FirstElementId.ModelPartId);
            request.Skip = 1;
            Assert.Equal(partB, Assert.Single(reader.GetResults(request)).FirstElementId.ModelPartId);
            Assert.Equal(2, reader.GetResults().Count);
        }
    }
}
