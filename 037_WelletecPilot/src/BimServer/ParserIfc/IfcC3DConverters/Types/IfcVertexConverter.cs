/*
 * Resolves an IFC vertex to a kernel 3D point. Only vertex points are accepted. Their geometry is
 * either a Cartesian point, which is converted directly, or a parameter on a curve or surface,
 * where the curve or surface is converted to kernel geometry and then evaluated.
 */
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;

using Net;

using System;

using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types
{
    /// <summary>
    /// Конвертер для IIfcVertexPoint.
    /// Возвращает 3D точку.
    /// На вход может приходить IfcCartesianPoint, IfcPointOnCurve или IfcPointOnSurface.
    /// </summary>
    public static class IfcVertexConverter
    {
        public static MbCartPoint3D ConvertVertex(IIfcVertex vertex)
        {
            MbCurve3D crv;
            Double t;
            MbSurface srf;
            Double u, v;

            // A vertex that is not a vertex point gives null here and reaches the default branch,
            // which throws.
            var pt = (vertex as IIfcVertexPoint)?.VertexGeometry;

            switch (pt)
            {
                case IIfcCartesianPoint cartesian:
                    return IfcGeometryPrimitivesConverter.convPoint3D(cartesian);

                // вершина, описывающая точку пересечения на кривой
                case IIfcPointOnCurve ifcCurvePoint:
                    crv = IfcCurve3DConverter.convCurve3D(ifcCurvePoint.BasisCurve, null);
                    t = (double)ifcCurvePoint.PointParameter.Value;

                    // Unlike edge conversion, a failed curve or surface conversion throws rather
                    // than returning null.
                    if (crv is null)
                        throw new Exception("cannot convert ifc curve");

                    return GetPoint(crv, t);

                // вершина, описывающая точку пересечения на поверхности
                case IIfcPointOnSurface ifcSurfacePoint:
                    srf = IfcSurfaceConverter.convSurface(ifcSurfacePoint.BasisSurface, null);

                    if (srf is null)
                        throw new Exception("cannot convert ifc surface");

                    u = (double)ifcSurfacePoint.PointParameterU.Value;
                    v = (double)ifcSurfacePoint.PointParameterV.Value;

                    return GetPoint(srf, u, v);

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Evaluates the curve at parameter t into a newly created point.
        /// </summary>
        private static MbCartPoint3D GetPoint(MbCurve3D curve, Double t)
        {
            var pt = new MbCartPoint3D();
            curve._PointOn(t, pt);

            return pt;
        }

        /// <summary>
        /// Surface counterpart: evaluates at (u, v) into a newly created point.
        /// </summary>
        private static MbCartPoint3D GetPoint(MbSurface surface, Double u, Double v)
        {
            var pt = new MbCartPoint3D();
            surface._PointOn(u, v, pt);

            return pt;
        }
    }
}
