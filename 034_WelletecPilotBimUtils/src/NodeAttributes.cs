using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// One row of the attributes table: the property sets of an element at one revision.
    /// </summary>
    public class NodeAttributes
    {
        public NodeAttributes(Guid nodeId, DateTime revision, ElementPropertySet[] attributes)
        {
            NodeId = nodeId;
            Revision = revision;
            Attributes = attributes;
        }

        public Guid NodeId { get; }

        public DateTime Revision { get; }

        public ElementPropertySet[] Attributes { get; }
    }
}
