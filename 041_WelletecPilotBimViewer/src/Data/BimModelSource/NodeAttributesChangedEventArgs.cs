/*
 * Carries the identifier of the IFC node whose attributes changed, as an event payload.
 */
using System;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public class NodeAttributesChangedEventArgs : EventArgs
    {
        public IfcNodeId Node { get; }

        public NodeAttributesChangedEventArgs(IfcNodeId node)
        {
            Node = node;
        }
    }
}
