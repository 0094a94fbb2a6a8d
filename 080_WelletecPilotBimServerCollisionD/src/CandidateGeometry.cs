/*
 * Reads one candidate item's tessellations from the solid storage and turns them into kernel
 * objects for collision checks. The constructor does all the work. Each tessellation is unpacked
 * either as a plain mesh or as an LZ4-packed serialized solid, moved into place and collected, and
 * every solid also gets a computed mesh. DeserializedSolids and Solid are filled only when the
 * item is not processed as a mesh. The owner must call Dispose once the pair has been checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using K4os.Compression.LZ4;
using Net;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    /// <summary>
    /// Геометрия элемента-кандидата, прочитанная из хранилища солидов: солиды и сетки каждой его
    /// тесселяции, перенесённые её размещением и размещением части модели. Если геометрию
    /// прочитать не удалось, DeserializedSolids/DeserializedMeshes остаются null (детектор
    /// сообщает об этом предупреждением и пропускает пару).
    /// </summary>
    internal class CandidateGeometry : IDisposable
    {
        public CandidateGeometry(IfcDimensionsSolidStorageItem item, IBimSolidStorage storage)
        {
            Item = item;
            try
            {
                // The model part placement is read once and applied to every tessellation after
                // its own placement.
                var modelPartMatrix = BimCollissionDetectorUtils.ArrayTransformMatrix(storage.GetModelPartPlacement().MeshPlacement);
                var solids = new List<MbSolid>();
                var meshes = new List<MbMesh>();
                foreach (var (tessellationId, placement, isMesh) in item.TessellationIds)
                {
                    var data = storage.GetSolidItem(tessellationId)?.Data;
                    // Missing or empty tessellation data is skipped, so an item with no readable
                    // data ends with empty lists rather than a failure.
                    if (data == null || data.Length == 0)
                        continue;

                    var matrix = BimBVHTree.GetMatrix(placement);
                    if (isMesh)
                    {
                        var mesh = ToMbMesh(SimpleBimMeshSerialization.DeserializeMeshData(data));
                        // Order matters: the tessellation's own placement is applied first, then
                        // the model part's, taking local coordinates into the shared space.
                        mesh.Transform(matrix);
                        mesh.Transform(modelPartMatrix);
                        meshes.Add(mesh);
                    }
                    else
                    {
                        var solidItem = capi_serialize_c.Deserialize(LZ4Pickler.Unpickle(data));
                        var solid = solidItem.AsMbSolid();
                        if (solid == null)
                            continue;
                        solid.Transform(matrix);
                        solid.Transform(modelPartMatrix);
                        solids.Add(solid);
                        var solidMesh = new MbMesh(true, null);
                        solid.CalculateMesh(Bim.ParserCore.BimTessellationCreator.TesselParamsToStepData(null), new MbFormNote(), solidMesh);
                        meshes.Add(solidMesh);
                    }
                }

                DeserializedMeshes = meshes;
                if (!item.ProcessAsMesh)
                {
                    DeserializedSolids = solids;
                    // One solid is used as is; several are united into a new solid. With no
                    // solids, or when the union fails, Solid is null.
                    Solid = solids.Count == 1 ? solids[0] : UniteSolids(solids);
                }
            }
            catch (Exception)
            {
                // Releases whatever was already published in the properties, then clears all three
                // so that the item is treated as unreadable.
                Dispose();
                DeserializedMeshes = null;
                DeserializedSolids = null;
                Solid = null;
            }
        }

        public IfcDimensionsSolidStorageItem Item { get; }

        public List<MbMesh> DeserializedMeshes { get; private set; }

        public List<MbSolid> DeserializedSolids { get; private set; }

        /// <summary>Солид элемента (все его солиды, объединённые в один).</summary>
        public MbSolid Solid { get; private set; }

        private static MbSolid UniteSolids(List<MbSolid> solids)
        {
            if (solids.Count == 0)
                return null;
            using var array = solids.FromList();
            MbSolid result = null;
            var code = action_solid_c.UnionSolid(array, MbeCopyMode.cm_Copy, ref result);
            return code == MbResultType.rt_Success ? result : null;
        }

        private static MbMesh ToMbMesh(SimpleBimMesh simpleMesh)
        {
            var mesh = new MbMesh(true, null);
            var grid = new MbFloatGrid();
            var vertices = simpleMesh.Vertices;
            // Vertices are flat x, y, z triples and a trailing incomplete triple is dropped; for
            // example, 7 floats give 2 points and the last float is ignored.
            for (var i = 0; i + 2 < vertices.Length; i += 3)
                grid.AddPoint(new MbFloatPoint3D(vertices[i], vertices[i + 1], vertices[i + 2]));
            var indices = simpleMesh.Indices;
            // Indices are read three at a time as triangles over the points added above; leftover
            // indices that do not make a full triple are ignored.
            for (var i = 0; i + 2 < indices.Length; i += 3)
                grid.GetMbGrid().AddTriangle(indices[i], indices[i + 1], indices[i + 2], true);
            mesh.AddGrid(grid.GetMbGrid());
            return mesh;
        }

        public void Dispose()
        {
            // A united solid is a separate object from the listed ones, so it is disposed on its
            // own. When Solid is the single listed solid, it is left to the loop below so it is
            // disposed only once.
            if (DeserializedSolids != null && Solid != null && !DeserializedSolids.Contains(Solid))
                Solid.Dispose();
            DeserializedSolids?.ForEach(x => x.Dispose());
            DeserializedMeshes?.ForEach(x => x.Dispose());
        }
    }
}
