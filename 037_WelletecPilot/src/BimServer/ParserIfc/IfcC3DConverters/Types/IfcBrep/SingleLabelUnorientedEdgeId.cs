/*
 * Identifies an edge by one integer label, so two ids are equal, and hash alike, exactly when
 * their labels match; ToString shows the label as an IfcEdge label for messages.
 */
using System;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public class SingleLabelUnorientedEdgeId : IUnorientedEdgeId
    {
        private readonly int _edgeId;

        public SingleLabelUnorientedEdgeId(int edgeId)
        {
            _edgeId = edgeId;
        }

        public override bool Equals(object? obj)
        {
            if (obj is not SingleLabelUnorientedEdgeId id)
            {
                return false;
            }

            return _edgeId == id._edgeId;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_edgeId);
        }

        public override string ToString()
        {
            return $"IfcEdge lbl {_edgeId}";
        }
    }
}
