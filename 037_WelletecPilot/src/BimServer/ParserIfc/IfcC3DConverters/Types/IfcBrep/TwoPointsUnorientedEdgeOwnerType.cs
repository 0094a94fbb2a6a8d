/*
 * Enumerates two owner kinds, IfcPolyLoop and IfcPolygonalFaceSet, with implicit values 0 and 1.
 */
namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public enum TwoPointsUnorientedEdgeOwnerType
    {
        IfcPolyLoop,
        IfcPolygonalFaceSet
    }
}
