/*
 * Identifies an edge by the keys of its two end points, regardless of direction, so a segment
 * walked A to B by one face matches the same segment walked B to A by its neighbour. The owner
 * type only picks the wording of ToString.
 */
using System;
using System.IO;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public class TwoPointsUnorientedEdgeId : IUnorientedEdgeId
    {
        public readonly int FirstPtKey;
        public readonly int SecondPtKey;

        private readonly TwoPointsUnorientedEdgeOwnerType _edgeOwnerType;

        public TwoPointsUnorientedEdgeId(int firstPtKey, int secondPtKey, TwoPointsUnorientedEdgeOwnerType edgeOwnerType)
        {
            FirstPtKey = firstPtKey;
            SecondPtKey = secondPtKey;

            _edgeOwnerType = edgeOwnerType;
        }

        public override bool Equals(object? obj)
        {
            if (obj is not TwoPointsUnorientedEdgeId id)
            {
                return false;
            }

            // The owner type is not compared, so equal keys from different owners give equal ids;
            // for example (7, 3) equals (3, 7).
            return ((FirstPtKey == id.FirstPtKey && SecondPtKey == id.SecondPtKey) ||
                    (FirstPtKey == id.SecondPtKey && SecondPtKey == id.FirstPtKey));
        }

        public override int GetHashCode()
        {
            // The hash must not depend on the order of the points, 
            // so the points are put in a fixed order first
            int minPt = Math.Min(FirstPtKey, SecondPtKey);
            int maxPt = Math.Max(FirstPtKey, SecondPtKey);

            // Both (7, 3) and (3, 7) hash as Combine(3, 7), which keeps the hash consistent with
            // Equals.
            return HashCode.Combine(minPt, maxPt);
        }

        public override string ToString()
        {
            switch (_edgeOwnerType)
            {
                case TwoPointsUnorientedEdgeOwnerType.IfcPolyLoop:
                    return $"IfcPolyLoop segment between pt lbl {FirstPtKey} and {SecondPtKey}";
                case TwoPointsUnorientedEdgeOwnerType.IfcPolygonalFaceSet:
                    return $"IfcPolygonalFaceSet face polygon segment between pt indices {FirstPtKey} and {SecondPtKey}";
                // An owner type outside the two handled values makes ToString throw
                // InvalidDataException.
                default:
                    throw new InvalidDataException("Unknown TwoPointsUnorientedEdgeOwnerType");
            }
        }
    }
}
