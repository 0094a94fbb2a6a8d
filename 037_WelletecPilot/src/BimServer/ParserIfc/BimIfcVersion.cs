/*
 * Names IFC schema variants; implicit values put Ifc4x3 after Unsupported, at 5.
 */
namespace Welletec.Pilot.BimServer.ParserIfc
{
    public enum BimIfcVersion
    {
        Ifc2,
        Ifc4,
        Ifc4x1,
        ifcCOBie,
        Unsupported,
        Ifc4x3,
    }
}
