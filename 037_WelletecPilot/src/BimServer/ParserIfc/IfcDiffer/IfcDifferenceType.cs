/*
 * Classifies how two IFC elements differ, with None as zero and explicit values from 1 to 6.
 */
namespace Welletec.Pilot.BimServer.ParserIfc.IfcDiffer
{
    public enum IfcDifferenceType
    {
        None = 0,
        ElementIsNotExists = 1,
        AttributesDifference = 2,
        StructureDifference = 3,
        PlacementDifference = 4,
        StyleDifference = 5,
        GeometryDifference = 6,
    }
}
