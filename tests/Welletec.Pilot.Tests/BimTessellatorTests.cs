/*
 * Meshes small IFC face sets parsed from inline STEP text and checks the model meshes built from
 * them. Open wraps entity lines in a minimal IFC4 header and data section and loads them with
 * xbim. Each test meshes its one face set, converts the single resulting mesh into a tessellation
 * and then into a model mesh, and compares vertex, triangle and edge index counts, the bounds and
 * the total area that Area sums from the triangles.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Welletec.Pilot.Bim.ParserCore;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimUtils;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// IFC face sets meshed without the kernel (BimTessellator) and turned into model meshes by
    /// 075's tessellation creator, as the geometry creator joins them for large face sets.
    /// </summary>
    public class BimTessellatorTests
    {
        /// <summary>
        /// Hands out a fresh random Guid each time a mesh id is requested.
        /// </summary>
        private class CountingGuids : IMeshGuidGenerator
        {
            public Guid GetGuid() => Guid.NewGuid();
        }

        /// <summary>
        /// The data passed in must be complete entity lines, each ending in a semicolon; the header
        /// declares only the IFC4 schema.
        /// </summary>
        private static IfcStore Open(string data) => IfcStore.Open(new MemoryStream(Encoding.UTF8.GetBytes(
            "ISO-10303-21;HEADER;FILE_SCHEMA(('IFC4'));ENDSEC;DATA;\n" + data + "ENDSEC;END-ISO-10303-21;")));

        /// <summary>
        /// Sums each triangle's area as half the length of the cross product of two of its edges.
        /// Indices come in threes, and index k points at entries k*3, k*3+1 and k*3+2 of the flat
        /// vertex array. For the unit square split into two right triangles with legs of 1, each
        /// triangle gives 0.5 and the total is 1.
        /// </summary>
        private static double Area(ModelMesh mesh)
        {
            double area = 0;
            for (var i = 0; i < mesh.Indices.Length; i += 3)
            {
                var p = mesh.Indices.Skip(i).Take(3).Select(k => new Vec3(mesh.Vertices[k * 3], mesh.Vertices[k * 3 + 1], mesh.Vertices[k * 3 + 2])).ToArray();
                double ux = p[1].X - p[0].X, uy = p[1].Y - p[0].Y, uz = p[1].Z - p[0].Z, vx = p[2].X - p[0].X, vy = p[2].Y - p[0].Y, vz = p[2].Z - p[0].Z;
                area += new Vec3(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx).Length / 2;
            }
            return area;
        }

        [Fact]
        public void TriangulatedFaceSetBecomesModelMesh()
        {
            using var model = Open(
                "#1=IFCCARTESIANPOINTLIST3D(((0.,0.,0.),(1.,0.,0.),(1.,1.,0.),(0.,1.,0.)));\n" +
                "#2=IFCTRIANGULATEDFACESET(#1,$,.F.,((1,2,3),(1,3,4)),$);\n");
            var faceSet = model.Instances.OfType<IIfcTriangulatedFaceSet>().Single();

            // The square has four corner points and two triangles, so the mesh keeps 4 vertices
            // and 6 indices, and its outline of four sides with two endpoint indices each gives 8
            // edge indices.
            var meshes = BimTessellator.Mesh(faceSet, null, new MeshCompensationData(), 1, XbimMatrix3D.Identity, new CountingGuids());
            var creator = new BimTessellationCreator();
            var modelMesh = creator.CreateModelMesh2(creator.ConvertBimMeshToTessellationP(meshes.Single().Item1, new TessellationOptimizationParams()));

            Assert.Equal(4, modelMesh.Vertices.Length / 3);
            Assert.Equal(6, modelMesh.Indices.Length);
            // the shared diagonal is flat, so only the square's four sides are drawn
            Assert.Equal(8, modelMesh.EdgeIndices.Length);
            // The square spans 0 to 1 on X, so both its bounds width and its summed area are 1.
            Assert.Equal(1, meshes[0].Item2.Bounds.SizeX, 6);
            Assert.Equal(1, Area(modelMesh), 6);
        }

        [Fact]
        public void ConcaveFaceOfFacetedBrepIsCutInsideItsOutline()
        {
            // an L-shaped face far from the origin: 3 m2, a corner at x = 3000 m
            using var model = Open(
                "#1=IFCCARTESIANPOINT((3000.,0.,0.));#2=IFCCARTESIANPOINT((3002.,0.,0.));#3=IFCCARTESIANPOINT((3002.,1.,0.));\n" +
                "#4=IFCCARTESIANPOINT((3001.,1.,0.));#5=IFCCARTESIANPOINT((3001.,2.,0.));#6=IFCCARTESIANPOINT((3000.,2.,0.));\n" +
                "#7=IFCPOLYLOOP((#1,#2,#3,#4,#5,#6));#8=IFCFACEOUTERBOUND(#7,.T.);#9=IFCFACE((#8));\n" +
                "#10=IFCCLOSEDSHELL((#9));#11=IFCFACETEDBREP(#10);\n");
            var brep = model.Instances.OfType<IIfcFacetedBrep>().Single();
            // Passed in so the test can read back whether, and by how much, the tessellator moved
            // the mesh.
            var compensation = new MeshCompensationData();

            // Six corners cut into triangles give four triangles and so 12 indices. The area is
            // the 2 by 1 lower strip plus the 1 by 1 upper square, 3, which holds only if no
            // triangle spills outside the L.
            var meshes = BimTessellator.Mesh(brep, compensation, 1000, XbimMatrix3D.Identity, new CountingGuids());
            var creator = new BimTessellationCreator();
            var modelMesh = creator.CreateModelMesh2(creator.ConvertBimMeshToTessellationP(meshes.Single().Item1, new TessellationOptimizationParams()));

            Assert.Equal(12, modelMesh.Indices.Length);
            Assert.Equal(3, Area(modelMesh), 6);
            // 3000 m at a scale of 1000 is beyond 2,000,000: the mesh is moved to the origin
            Assert.False(compensation.IsEmpty);
            // 3000 times 1000 is 3,000,000; the recorded shift of -3000 brings the face's lowest X
            // to 0 in the bounds.
            Assert.Equal(-3000, compensation.MeshVertexCompensation.X);
            Assert.Equal(0, meshes[0].Item2.Bounds.X, 6);
        }
    }
}
