namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    /// <summary>
    /// Identifies an edge of a shell whatever its direction, so the faces sharing it find one
    /// edge: implementations compare equal (and hash alike) for both orders of its ends.
    /// </summary>
    public interface IUnorientedEdgeId
    {
    }
}
