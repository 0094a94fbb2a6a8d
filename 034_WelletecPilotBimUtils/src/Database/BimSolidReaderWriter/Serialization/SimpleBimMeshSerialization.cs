/*
 * Turns a SimpleBimMesh into an LZ4-pickled byte array and back. Serializing writes the vertex
 * array and then the index array into a buffer sized by MeasureSerializationLength, and compresses
 * it at the given level, L03_HC by default. Deserializing unpickles the bytes and reads the arrays
 * back in the same order, so the write order and read order must stay in step.
 */
using Welletec.Pilot.BimUtils.Serialization;
using K4os.Compression.LZ4;

namespace Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization
{
    public static class SimpleBimMeshSerialization
    {
        public static byte[] SerializeMeshData(SimpleBimMesh mesh, LZ4Level lZ4Level = LZ4Level.L03_HC)
        {
            var offset = 0;
            var bytes = new byte[mesh.MeasureSerializationLength()];
            SerializerUtils.WriteDoubleArray(bytes, mesh.Vertices, ref offset);
            SerializerUtils.WriteUintArray(bytes, mesh.Indices, ref offset);

            return LZ4Pickler.Pickle(bytes, lZ4Level);
        }

        public static SimpleBimMesh DeserializeMeshData(byte[] bytes)
        {
            var offset = 0;
            var unpickled = LZ4Pickler.Unpickle(bytes);
            double[] vertices = SerializerUtils.ReadDoubleArray(unpickled, ref offset);
            uint[] indices = SerializerUtils.ReadUintArray(unpickled, ref offset);

            return new SimpleBimMesh(vertices, indices);
        }
    }
}
