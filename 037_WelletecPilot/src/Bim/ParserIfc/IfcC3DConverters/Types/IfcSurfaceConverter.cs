using System;
using System.Collections.Generic;
using Net;
using Xbim.Ifc4.Interfaces;
using Math = System.Math;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    /// <summary>
    /// Converts IFC surfaces into kernel surfaces: a plane from its placement, a surface of
    /// revolution from its open profile curve turned about its axis. Other surface kinds give null
    /// (the callers then skip the face or report the solid as not created).
    /// </summary>
    public static class IfcSurfaceConverter
    {
        public static MbSurface convSurface(IIfcSurface ipSurface, ICollection<Enum> creationErrorDetails = null)
        {
            switch (ipSurface)
            {
                case IIfcPlane plane:
                    return new MbPlane(IfcGeometryPrimitivesConverter.convPlacement3D(plane.Position));
                case IIfcSurfaceOfRevolution surfaceOfRevolution:
                    return convSurfaceOfRevolution(surfaceOfRevolution, true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The profile's curve turned a full turn about the axis; iClosed asks the kernel for a
        /// surface closed along the turn.
        /// </summary>
        public static MbSurface convSurfaceOfRevolution(IIfcSurfaceOfRevolution ipSurface, bool iClosed)
        {
            if (!(ipSurface.SweptCurve is IIfcArbitraryOpenProfileDef profile) || profile.Curve == null || ipSurface.AxisPosition == null)
            {
                return null;
            }

            var curve = IfcCurve3DConverter.convCurve3D(profile.Curve);
            if (curve == null)
            {
                return null;
            }

            if (ipSurface.Position != null)
            {
                var placement = IfcGeometryPrimitivesConverter.convPlacement3D(ipSurface.Position);
                var matrix = new MbMatrix3D();
                placement.GetMatrixFrom(matrix);
                curve.GetMbSpaceItem().Transform(matrix, null);
            }

            var axis = IfcGeometryPrimitivesConverter.convAxis3D(ipSurface.AxisPosition);
            return new MbRevolutionSurface(curve, axis, 2 * Math.PI, iClosed);
        }

        /// <summary>The dimension of a curve's points (2 for a curve in a surface's parameter plane, 3 in space).</summary>
        public static int getIfcCurveDim(IIfcCurve ipCurve)
        {
            return ipCurve?.Dim ?? 0;
        }
    }
}
