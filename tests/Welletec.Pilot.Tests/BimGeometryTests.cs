/*
 * Runs one IFC file through the parser from start to finish, then reopens both databases it wrote
 * to check each product's status, mesh and solid record. The house fixture is edited in memory so
 * that the wall gets a second body item and a slab is added, and the result is written to a
 * temporary folder that Dispose removes. All writing happens inside one using block, so both
 * databases are closed before the reads begin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.FileProcessors;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// 037's geometry path as the worker runs it: the factory's IFC parser makes each product's
    /// geometry through BimGeometryCreator into the model database and the solid database the file
    /// processor gives it. The wall's extrusion needs the C3D kernel (a stand-in here, which fails);
    /// a triangulated face set is meshed by 075's BimTessellator without the kernel.
    /// </summary>
    public class BimGeometryTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each run gets its own folder and parallel
        /// runs never share files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"ifcgeo-{Guid.NewGuid()}")).FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void ProductsGetTheirMeshesOrTheKernelsFailure()
        {
            // #104 is added to the wall's body items and #100 to the containment list that held
            // only #50, so the wall carries both an extrusion and the face set. The slab's face
            // set is two triangles with 1-based indices, (1,2,3) and (1,3,4), that cover a 1000 by
            // 1000 square. String.Replace matches exactly, so if the fixture had CRLF line ends,
            // the "ENDSEC;\nEND-ISO" edit would silently do nothing.
            var ifc = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "house.ifc"))
                .Replace("'SweptSolid',(#54));", "'SweptSolid',(#54,#104));")
                .Replace("(#50),#40);", "(#50,#100),#40);")
                .Replace("ENDSEC;\nEND-ISO", string.Join("\n",
                    "#100=IFCSLAB('1Q7pQ2wLz9XeH3rb4sB0aA',$,'Slab 1',$,$,#41,#102,$,.FLOOR.);",
                    "#102=IFCPRODUCTDEFINITIONSHAPE($,$,(#103));",
                    "#103=IFCSHAPEREPRESENTATION(#11,'Body','Tessellation',(#104));",
                    "#104=IFCTRIANGULATEDFACESET(#105,$,.T.,((1,2,3),(1,3,4)),$);",
                    "#105=IFCCARTESIANPOINTLIST3D(((0.,0.,0.),(1000.,0.,0.),(1000.,1000.,0.),(0.,1000.,0.)));",
                    "ENDSEC;\nEND-ISO"));
            var path = Path.Combine(_folder, "house.ifc");
            File.WriteAllText(path, ifc);
            var logger = log4net.LogManager.GetLogger(typeof(BimGeometryTests));
            var files = new FileStorageProvider(_folder, new FileLoader(null));
            var builder = new ModelPartBuilder(null, new FileChangeInfo { FileName = "house.ifc" }, null, files, true);
            string solidFile;
            // A fixed UTC timestamp; the parser's revision is taken from storage.BmTimestamp and
            // not from this value.
            using (var storage = builder.CreateBimDatabaseFile(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc)))
            using (var solidStorage = new BimSolidStorageFactory(null, files, true, logger).NewBimSolidStorage())
            using (var parser = new BimParserFactory().GetIfcParser())
            {
                storage.InitTransaction();
                solidStorage.InitTransaction();
                var arguments = new IfcParsingArguments().WithFilePath(path).WithRevision(storage.BmTimestamp).WithModelPartId(Guid.NewGuid()).WithModelPartName("House");
                parser.Parse(arguments, new BimDataProvider().WithBMStorage(storage).WithSLDBMStorage(solidStorage), null, null, logger);
                // The file name is read while the solid storage is still open, because the storage
                // is disposed at the end of the block.
                solidFile = solidStorage.DatabaseFileName;
            }

            List<SolidStorageItem> solids;
            using (var solidDatabase = new BimSolidStorageDatabaseAdapter(solidFile, false))
                solids = solidDatabase.SelectSolidNodes().ToList();

            // Single fails unless the builder wrote exactly one model database into the folder.
            using var reader = new ModelPartDatabaseReader(Directory.GetFiles(_folder, "*.bm").Single(), null);
            // ToDictionary throws on duplicate names, so every product in the fixture needs a
            // distinct name.
            var nodes = reader.GetAllNodes().ToDictionary(n => n.Name);
            var tessellations = reader.GetAllTessellations().ToList();
            // the extrusion fails in the kernel stand-in, the wall's face set is still meshed: the statuses combine
            Assert.Equal(nameof(IfcRepresentationStatus.SOLID_CREATION_ERROR), nodes["Wall 1"].RepresentationStatus);
            // The slab has only the face set, which needs no kernel, so nothing fails for it.
            Assert.Equal(nameof(IfcRepresentationStatus.SUCCESS), nodes["Slab 1"].RepresentationStatus);
            foreach (var node in new[] { nodes["Wall 1"], nodes["Slab 1"] })
            {
                // The predicate form of Single demands exactly one tessellation per node, so the
                // wall's failed extrusion must add none next to its mesh.
                var tessellation = Assert.Single(tessellations, t => t.NodeId == node.Guid);
                Assert.NotEmpty(tessellation.ModelMesh.Vertices);
                // The solid record must point back to both the node and this tessellation, and be
                // flagged as a mesh.
                Assert.Contains(solids, s => s.NodeId == node.Guid && s.TessellationId == tessellation.Id && s.IsMesh);
            }
        }
    }
}
