/*
 * Helpers that build kernel geometry from IFC-derived data: single-face solids, merged solids,
 * polyline contours from point lists, and B-spline weights, knots and order read from IFC curves.
 * Merging records a kernel failure code in the caller's collection and returns null. The 2D
 * contour builder passes a self-intersecting result to FixSelfIntersectedCurve, which trims the
 * curve between intersection parameters. GetSweptSolidDiameter is an extension on representation
 * items that returns 0 for anything but a swept disk solid.
 */
using Net;
using Welletec.Pilot.BimServer.ParserCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProfileResource;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    public static class IfcHelpers
    {
        public static MbSolid CreateSolidFromFace(MbFace ipFace, bool iDuplicate)
        {
            // With iDuplicate the shell gets a copy; otherwise the caller's face object itself
            // goes into the new solid.
            if (iDuplicate)
                ipFace = ipFace.DataDuplicate(null);
            return new MbSolid(new MbFaceShell(ipFace), null);
        }
        
        public static MbSolid GetMergedSolid(List<MbSolid> iaSolids, bool iDoBooleanUnion, ICollection<Enum> creationErrorDetails)
        {
            // Empty input gives null, and a single solid is returned as is, with no union call and
            // no error entry.
            if (!iaSolids.Any())
                return null;
            if (iaSolids.Count == 1)
                return iaSolids[0];
            MbSolid solid = null;
            MbSnameMaker nameMaker = NameMakerFactory.Create();
            using (RparrayMbSolid solidsArray = C3DHelpers.FromList(iaSolids))
            {
                MbResultType res;
                if (iDoBooleanUnion == false)
                {
                    res = action_solid_c.UnionSolid(solidsArray, nameMaker, ref solid);
                }
                else
                {
                    RparrayMbSolid emptyArray = C3DHelpers.GetSolidArrayUnsafe(0);
                    res = action_solid_c.UnionSolid(solidsArray, MbeCopyMode.adopt, false, nameMaker, false, ref solid,
                        emptyArray);
                }

                // Any result other than rtNone is added to the error details, and whatever solid
                // holds is dropped by returning null.
                if (res != MbResultType.rtNone)
                {
                    creationErrorDetails.Add((Enum)res);
                    return null;
                }
            }

            return solid;
        }

        public static double GetSweptSolidDiameter(this IIfcRepresentationItem pItem)
        {
            if (pItem == null)
                return 0;
            // Example: radius 0.05 gives diameter 0.1.
            if (pItem is IIfcSweptDiskSolid swept)
                return (double)swept.Radius.Value * 2;
            return 0;
        }

        public static MbContour3D Create3DContourByPoints(List<MbCartPoint3D> points, bool closed, double precision)
        {
            var resultContour = new MbContour3D();
            if (!points.Any())
                return resultContour;
            // A single point still yields one zero-length segment, so the contour is not empty.
            if (points.Count == 1)
            {
                resultContour.AddSegment(new MbLineSegment3D(points[0], points[0]).GetMbCurve3D(), true);
                return resultContour;
            }
            // N points give N - 1 segments that join neighbours in list order.
            for (int i = 0; i + 1 < points.Count; ++i)
            {
                resultContour.AddSegment(new MbLineSegment3D(points[i], points[i + 1]).GetMbCurve3D(), true);
            }

            var lastPoint = points.Last();
            var firstPoint = points.First();
            // The closing segment is added only when the ends differ beyond precision: four square
            // corners get a fourth edge, while a list that repeats its first point at the end
            // keeps just its existing segments.
            if (closed && !firstPoint.IsSame(lastPoint,precision))
            {
                resultContour.AddSegment(new MbLineSegment3D(lastPoint, firstPoint).GetMbCurve3D(),true);
            }
            return resultContour;
        }
        public static MbCurve Create2DContourByPoints(List<MbCartPoint> points, bool closed, double precision)
        {
            MbContour resultContour = new MbContour();
            if (!points.Any())
                return resultContour.AsMbCurve();
            if (points.Count == 1)
            {
                resultContour.AddSegment(new MbLineSegment(points[0], points[0]).GetMbCurve());
                return resultContour.AsMbCurve();
            }
            for (int i = 0; i + 1 < points.Count; ++i)
            {
                resultContour.AddSegment(new MbLineSegment(points[i], points[i + 1]).GetMbCurve());
            }

            var lastPoint = points.Last();
            var firstPoint = points.First();
            if (closed && !firstPoint.IsSame(lastPoint, precision))
            {
                resultContour.AddSegment(new MbLineSegment(lastPoint, firstPoint).GetMbCurve());
            }
            // Unlike the 3D builder, the 2D contour is checked for self-intersection, with a fixed
            // tolerance of 1E-06.
            if (resultContour.IsSelfIntersect(1E-06))
            {
                return FixSelfIntersectedCurve(resultContour.AsMbCurve());
            }

            return resultContour.AsMbCurve();
        }

        public static MbCurve FixSelfIntersectedCurve(MbCurve curve)
        {
            var restartIteration = true;
            // Each pass trims at the first intersection pair; another pass runs only when more
            // than one pair was found, so after a single pair the trimmed curve is returned
            // without a new check.
            while (restartIteration)
            {
                double length = curve.GetParamLength();
                var parameters = new SarrayDouble(0, 1);
                var parameters2 = new SarrayDouble(0, 1);
                action_point_c.CurveSelfIntersect(curve, 1E-06, 1E-06, parameters, parameters2);
                var size = parameters.size();
                if (size == 0)
                {
                    return curve;
                }
                restartIteration = size > 1;
                var param = parameters.GetElement(0);
                var param2 = parameters2.GetElement(0);
                double parameterFrom, parameterTo;
                // The trim direction depends on how far apart the pair lies: with parameter length
                // 10, params 2 and 5 differ by 3, which is under half, so the curve is trimmed
                // from 5 to 2; params 2 and 8 differ by 6 and are trimmed from 2 to 8.
                if (param2 - param < length / 2)
                {
                    parameterFrom = param2;
                    parameterTo = param;
                }
                else
                {
                    parameterFrom = param;
                    parameterTo = param2;
                }

                curve = curve.Trimmed(parameterFrom, parameterTo, 1);
            }

            return curve;
        }

        /// <summary>
        /// Get common data for Xbim classes IfcBSplineCurveWithKnots and IfcTrimmedCurve.
        /// See The link http://www.buildingsmart-tech.org/ifc/IFC4/Add2/html/schema/ifcgeometryresource/lexical/ifcbsplinecurvewithknots.htm
        /// </summary>
        public static bool GetBSplineCurveWithKnotsParametersCommon(IIfcBSplineCurveWithKnots bSplineCurveWithKnots, 
            out SarrayDouble weights, out SarrayDouble knots, out ulong degree, out bool closed)
        {
            // The outputs are preset so that a false return leaves knots null, degree 0 and closed
            // false.
            weights = C3DHelpers.GetDoubleArray(bSplineCurveWithKnots.ControlPointsList.Count);
            knots = null;
            degree = 0;
            closed = false;

            if (bSplineCurveWithKnots is IIfcRationalBSplineCurveWithKnots rationalBSplineCurveWithKnots)
            {
                // A rational curve must carry exactly one weight per control point or the method
                // fails; a non-rational curve gets weight 1 for each point.
                if(rationalBSplineCurveWithKnots.WeightsData.Count != bSplineCurveWithKnots.ControlPointsList.Count)
                    return false;
                
                foreach (var w in rationalBSplineCurveWithKnots.WeightsData)
                    weights.push_back((double) w.Value);
            }
            else
            {
                foreach (var d in Enumerable.Repeat<double>(1.0, bSplineCurveWithKnots.ControlPointsList.Count))
                    weights.push_back(d);
            }

            //Set KNOTS
            knots = C3DHelpers.GetDoubleArray(bSplineCurveWithKnots.KnotMultiplicities.Count);

            // Knots are expanded by their multiplicities: knots 0 and 1 with multiplicities 3 and
            // 3 give 0, 0, 0, 1, 1, 1.
            for (int i = 0; i < bSplineCurveWithKnots.KnotMultiplicities.Count; ++i)
            {
                double curKnot = (double)bSplineCurveWithKnots.Knots[i].Value;
                int mult = Convert.ToInt32(bSplineCurveWithKnots.KnotMultiplicities[i].Value);
                for (int j = 0; j < mult; ++j)
                {
                    knots.push_back(curKnot);
                }
            }

            // The output is the IFC degree plus one, so degree 2 gives 3.
            degree = Convert.ToUInt64(bSplineCurveWithKnots.Degree.Value) + 1;
            closed = Convert.ToBoolean(bSplineCurveWithKnots.ClosedCurve.Value);
            // The closed flag is cleared when the knot count equals the control point count plus
            // that value: 3 control points at degree 2 with 6 knots give 6 = 3 + 3, so closed
            // becomes false.
            if (closed && knots.size() == Convert.ToUInt64(bSplineCurveWithKnots.ControlPointsList.Count) + degree)
                closed = false;
            
            return true;
        }
    }
}
