/*
 * Describes a model node by name and integer IFC type, and NodeInfoCollection maps Guids to such
 * nodes. The defaults of -1 and empty are always replaced by the constructor. WithNodeId sets the
 * id on the same instance and returns it, so calls can be chained.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public class NodeInfoCollection : Dictionary<Guid, NodeInfo>
    {
    }

    public class NodeInfo
    {
        public NodeInfo(string name, int type)
        {
            Name = name;
            IfcType = type;
        }

        public IfcNodeId NodeId { get; set; }

        public int IfcType { get; private set; } = -1;

        public string Name { get; private set; } = string.Empty;

        public NodeInfo WithNodeId(IfcNodeId nodeId)
        {
            NodeId = nodeId;
            return this;
        }
    }
}
