using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The axes of an IFC grid and the grid's placement (16 values).
    /// </summary>
    [ProtoContract]
    public class GridObject
    {
        [ProtoMember(1)]
        public List<GridAxis> GridAxes { get; set; }

        [ProtoMember(2, IsPacked = true)]
        public double[] Placement { get; set; }
    }

    /// <summary>
    /// One grid axis: its IFC entity label, tag and the 2D points of its curve.
    /// </summary>
    [ProtoContract]
    public class GridAxis
    {
        public enum AxisType
        {
            Line,
            Segments,
            Polyline,
            Arc,
            Circle
        }

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Label { get; set; }

        [ProtoMember(3)]
        public AxisType Type { get; set; }

        [ProtoMember(4, IsPacked = true)]
        public float[] Data { get; set; }
    }
}
