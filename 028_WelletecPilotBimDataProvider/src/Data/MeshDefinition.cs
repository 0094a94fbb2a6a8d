/*
 * Wraps a BimUtils model mesh as an SDK mesh definition. Vertex, normal, index and edge index
 * sequences pass straight through, and equality and hashing are delegated to the wrapped mesh.
 */
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK;
using BimUtils = Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class MeshDefinition : IMeshDefinition
    {
        private readonly BimUtils.ModelMesh _modelMesh;

        public MeshDefinition(BimUtils.ModelMesh modelMesh)
        {
            _modelMesh = modelMesh;
        }

        public IEnumerable<float> Vertices => _modelMesh.Vertices;

        public IEnumerable<float> Normals => _modelMesh.Normals;

        public IEnumerable<uint> Indices => _modelMesh.Indices;
        public IEnumerable<uint> EdgeIndices => _modelMesh.EdgeIndices;

        public override bool Equals(object other)
        {
            // Two wrappers are equal only when their wrapped meshes are equal by the mesh's own
            // Equals, and a non-MeshDefinition argument gives false.
            return other is MeshDefinition m && _modelMesh.Equals(m._modelMesh);
        }

        public override int GetHashCode()
        {
            return _modelMesh.GetHashCode();
        }
    }
}
