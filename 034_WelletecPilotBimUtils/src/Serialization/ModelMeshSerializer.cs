/*
 * Writes a mesh's vertices, normals, indices, edge indices and color into one byte buffer and
 * reads them back in the same order. Nothing in the buffer marks where one field ends, so
 * Serialize, Deserialize and MeasureSerializationLength must keep the same field order.
 */
namespace Welletec.Pilot.BimUtils.Serialization
{
    public static class ModelMeshSerializer
    {
        public static byte[] Serialize(ModelMesh mesh)
        {
            var offset = 0;
            var bytes = new byte[MeasureSerializationLength(mesh)];
            SerializerUtils.WriteFloatArray(bytes, mesh.Vertices, ref offset);
            SerializerUtils.WriteFloatArray(bytes, mesh.Normals, ref offset);
            SerializerUtils.WriteUintArray(bytes, mesh.Indices, ref offset);
            SerializerUtils.WriteUintArray(bytes, mesh.EdgeIndices, ref offset);
            SerializerUtils.WriteUint(bytes, mesh.Color, ref offset);
            return bytes;
        }

        public static ModelMesh Deserialize(byte[] bytes)
        {
            var offset = 0;
            return new ModelMesh
            {
                Vertices = SerializerUtils.ReadFloatArray(bytes, ref offset),
                Normals = SerializerUtils.ReadFloatArray(bytes, ref offset),
                Indices = SerializerUtils.ReadUintArray(bytes, ref offset),
                EdgeIndices = SerializerUtils.ReadUintArray(bytes, ref offset),
                Color = SerializerUtils.ReadUint(bytes, ref offset)
            };
        }

        private static int MeasureSerializationLength(ModelMesh mesh)
        {
            // Each array costs a 4-byte prefix plus 4 bytes per float or uint element, and the
            // color adds 4 more. For example, arrays of 3, 3, 3 and 0 elements give 16 + 9 * 4 + 4
            // = 56 bytes.
            return 4 + mesh.Vertices.Length * 4
                + 4 + mesh.Normals.Length * 4
                + 4 + mesh.Indices.Length * 4
                + 4 + mesh.EdgeIndices.Length * 4
                + 4;
        }
    }
}
