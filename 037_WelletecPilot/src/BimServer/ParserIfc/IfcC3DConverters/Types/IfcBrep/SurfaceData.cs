/*
 * Holds a surface together with facts found about it on construction. The main constructor checks
 * whether a surface of revolution has a generating curve that meets its axis. It then swaps any
 * surface that is not already of the plane space type but is planar within 1e-10 for an MbPlane
 * built from its placement, unless it was flagged as self-intersecting. The second constructor
 * takes a new surface but copies the self-intersection flag from earlier data without checking
 * again.
 */
using Math = System.Math;
using Net;
using System;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public class SurfaceData
    {
        private const int PlaneSpaceType = 303;
        private const int RevolutionSurfaceSpaceType = 310;
        private const int RevolutionSurfaceCstType = 766;
        private const double IntersectAccuracy = 1e-06;

        public SurfaceData(MbSurface surf)
        {
            BaseSurface = surf;
            CheckRevolutionSurface();

            if (surf != null && !IsSelfIntersectingRevolution && (int)surf.GetMbSpaceItem().IsA() != PlaneSpaceType && surf.IsPlanar(1e-10))
            {
				var placement = new MbPlacement3D();
                // If no plane placement can be obtained, the original surface is kept.
                if (surf.GetPlanePlacement(placement))
                {
                    BaseSurface = new MbPlane(placement).AsMbSurface();
                }
            }
        }

        public SurfaceData(MbSurface surf, SurfaceData calculatedData)
        {
            BaseSurface = surf;
            if (calculatedData != null)
            {
                IsSelfIntersectingRevolution = calculatedData.IsSelfIntersectingRevolution;
            }
        }

        /// <summary>
        /// Check that curve and axis do not intersect
        /// </summary>
        private void CheckRevolutionSurface()
        {
            if (BaseSurface == null) return;
			var mbSpaceItem = BaseSurface.GetMbSpaceItem();
            if ((int)mbSpaceItem.IsA() != RevolutionSurfaceSpaceType) return;
			var revSurface = MbRevolutionSurface.CreateByNative(mbSpaceItem.Downcast((CstTypes)RevolutionSurfaceCstType), mbSpaceItem, false);
            var axis = revSurface.GetAxis();
            var origin = axis.GetOrigin();
            var dir = axis.GetAxisZ().GetNormalized();
            var axisLine = new MbLine3D(origin, dir);
            var curveToRevolve = revSurface.GetMbSweptSurface().GetCurve();

            IsNonPlaneRevolution = !revSurface.IsPlaneData();

            var times1 = new SarrayDouble();
            var times2 = new SarrayDouble();
            // times1 holds the hit parameters on the axis line and times2 those on the generating
            // curve, found to IntersectAccuracy.
            action_point_c.CurveCurveIntersection(axisLine.AsMbCurve3D(), curveToRevolve, times1, times2, IntersectAccuracy, Net.Math.DefaultMathVersion());

            if (times1.size() > 0 || times2.size() > 0)
            {
                // A closed curve touching the axis at any point is flagged at once.
                if (curveToRevolve.IsClosed())
                {
                    IsSelfIntersectingRevolution = true;
                    return;
                }

                var times2list = times2.ToEnumerable().ToList();

                times2list.Sort();
                // An open curve may touch the axis only at its ends: for a curve on [0, 1], hits
                // {0}, {1} or {0, 1} pass, while {0.5} or {0, 0.5} set the flag.
                if (times2list.Count == 1 &&
                    (System.Math.Abs(times2list[0] - curveToRevolve.GetTMin()) < IntersectAccuracy ||
                     System.Math.Abs(times2list[0] - curveToRevolve.GetTMax()) < IntersectAccuracy))
                {
                    return;
                }
                if (times2list.Count == 2 &&
                    (System.Math.Abs(times2list[0] - curveToRevolve.GetTMin()) < IntersectAccuracy &&
                     System.Math.Abs(times2list[1] - curveToRevolve.GetTMax()) < IntersectAccuracy))
                {
                    return;
                }

                IsSelfIntersectingRevolution = true;
            }
        }

        public MbSurface BaseSurface { get; }

        /// <summary>
        /// True when the revolved curve meets the axis other than only at its end points; such
        /// surfaces are never replaced by a plane.
        /// </summary>
        public bool IsSelfIntersectingRevolution { get; private set; }
        public bool IsNonPlaneRevolution { get; private set; }
    }
}
