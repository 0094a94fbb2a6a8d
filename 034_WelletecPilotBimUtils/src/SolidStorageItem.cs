using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A solid of the solid storage. The BIM solid database fills the node columns (node and
    /// tessellation ids, bounds, transformation, mesh flag, node type); the IFC solid storage fills
    /// the element columns (id, type, solid data, dimensions, placements).
    /// </summary>
    public class SolidStorageItem
    {
        public Guid NodeId { get; set; }

        public Guid TessellationId { get; set; }

        public byte[] Bounds { get; set; }

        public byte[] Transformation { get; set; }

        public bool IsMesh { get; set; }

        public int NodeType { get; set; }

        public string Id { get; set; }

        public IfcType Type { get; set; }

        public List<byte[]> Data { get; set; }

        public double[] Dimensions { get; set; }

        public List<SolidStoragePlacementItem> Placements { get; set; }
    }

    /// <summary>
    /// The stored solid data of one tessellation.
    /// </summary>
    public class SolidDataStorageItem
    {
        public Guid TessellationId { get; set; }

        public byte[] Data { get; set; }
    }
}
