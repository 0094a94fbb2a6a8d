using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Placement (16 values, row by row) and ARGB color of one mesh instance of an element.
    /// </summary>
    [ProtoContract]
    public class MeshProperties
    {
        [ProtoMember(1)]
        public uint MeshColor { get; set; }

        [ProtoMember(2, IsPacked = true)]
        public double[] MeshPlacement { get; set; }
    }
}
