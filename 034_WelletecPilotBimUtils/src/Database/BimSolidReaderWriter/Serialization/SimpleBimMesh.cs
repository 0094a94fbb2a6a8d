/*
 * Holds a mesh as a flat array of vertex doubles plus a uint index array, and reports how many
 * bytes its uncompressed serialized form takes.
 */
namespace Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization
{
    public class SimpleBimMesh
    {
        private double[] _vertices;
        private uint[] _indices;
        
        public SimpleBimMesh(double[] vertices, uint[] indices)
        {
            _vertices = vertices;
            _indices = indices;
        }

        public double[] Vertices => _vertices;
        
        public uint[] Indices => _indices;

        public int MeasureSerializationLength()
        {
            // Each double takes 8 bytes and each index 4, plus three 4-byte fields. For example, 3
            // vertices and 3 indices give 4+24+4+12+4 = 48.
            return 4 + Vertices.Length * 8 + 4 + Indices.Length * 4 + 4;
        }
    }
}
