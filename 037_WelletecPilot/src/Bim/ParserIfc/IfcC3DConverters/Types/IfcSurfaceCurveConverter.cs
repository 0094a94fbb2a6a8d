using Net;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    /// <summary>
    /// Curves and surfaces of swept solids, half spaces and B-rep edges: the space curves through
    /// IfcCurve3DConverter, the surfaces through IfcSurfaceConverter, and a curve given in a
    /// surface's parameter plane as a curve on that surface.
    /// </summary>
    public static class IfcSurfaceCurveConverter
    {
        public static MbSurface convSurfaceC(IIfcSurface ipSurface)
        {
            return ipSurface == null ? null : IfcSurfaceConverter.convSurface(ipSurface, null);
        }

        public static MbCurve3D convCurve3D(IIfcCurve ipCurve)
        {
            return ipCurve == null ? null : IfcCurve3DConverter.convCurve3D(ipCurve);
        }

        public static MbCurve3D getCurveOnSurface(IIfcCurve ipCurve, MbSurface surface)
        {
            if (ipCurve == null || surface == null)
            {
                return null;
            }

            var curve2D = IfcCurve2DConverter.convCurve2D(ipCurve);
            return curve2D == null ? null : new MbSurfaceCurve(surface, curve2D, true);
        }
    }
}
