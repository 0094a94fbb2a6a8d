using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A triangle mesh: three floats per vertex and normal, three indices per triangle, two per
    /// edge, and an ARGB color.
    /// </summary>
    [ProtoContract]
    public class ModelMesh
    {
        [ProtoMember(1, IsPacked = true)]
        public float[] Vertices { get; set; }

        [ProtoMember(2, IsPacked = true)]
        public float[] Normals { get; set; }

        [ProtoMember(3, IsPacked = true)]
        public uint[] Indices { get; set; }

        [ProtoMember(4, IsPacked = true)]
        public uint[] EdgeIndices { get; set; }

        [ProtoMember(5)]
        public uint Color { get; set; }
    }
}
