/*
 * Converts IFC curve entities, read through the Xbim interfaces, into the geometry kernel's 3D
 * curves (MbCurve3D) and contours (MbContour3D). convCurve3D is the entry point: it tests the
 * runtime type of the IFC curve and routes it to one private converter per curve kind. The
 * composite, trimmed, reparametrised, offset and swept-disk converters call back into convCurve3D
 * for their parent, basis or directrix curve, so nested curves are converted recursively. A
 * converter that cannot build a curve usually returns null, while the dispatcher throws
 * NotSupportedException for kinds it does not handle. An optional creationErrorDetails collection
 * is passed down to the trimming code, which adds error codes to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.IO.Memory;
using Net;
using Xbim.Ifc4.GeometryResource;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    /// <summary>
    /// Holds no fields; every member is static and gets all its input through parameters, so calls
    /// have no required order.
    /// </summary>
    public static class IfcCurve3DConverter
    {
        /// <summary>
        /// The IFC line's origin point and its direction vector are converted separately and then
        /// combined into an unbounded MbLine3D.
        /// </summary>
        private static MbCurve3D convLine(IIfcLine ipItem)
        {
            var pnt = ipItem.Pnt;
            var dir = ipItem.Dir;

            MbCartPoint3D pt1 = IfcGeometryPrimitivesConverter.convPoint3D(pnt);
            MbVector3D straDir = IfcGeometryPrimitivesConverter.convVector3D(dir);
            MbLine3D result = new MbLine3D(pt1, straDir);
            return result.AsMbCurve3D();
        }

        private static MbCurve3D convCircle(IIfcCircle ipItem)
        {
            // Only 3D axis placements are handled; a circle positioned by any other placement
            // yields null, and a trimmed curve built on it then also returns null.
            if (ipItem.Position is IIfcAxis2Placement3D)
            {
                MbPlacement3D place = IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position as IIfcAxis2Placement3D);
                // The full circle is an MbArc of the IFC radius, positioned and oriented by the
                // converted placement.
                return new MbArc3D(new MbArc((double)ipItem.Radius), place).AsMbCurve3D();
            }
            return null;
        }

        private static MbCurve3D convEllipse(IIfcEllipse ipItem)
        {
            if (ipItem.Position is IIfcAxis2Placement3D)
            {
                MbPlacement3D place = IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position as IIfcAxis2Placement3D);

                // The ellipse is built from the converted placement and both semi-axis lengths,
                // with IfcGeometryPrimitivesConverter.M_PI2 as the final argument.
                MbArc3D ellips = new MbArc3D(place, (double)ipItem.SemiAxis1, 
                    (double)ipItem.SemiAxis2, IfcGeometryPrimitivesConverter.M_PI2);
                return ellips.AsMbCurve3D();
            }
            return null;
        }

        private static MbCurve3D convIfcPolyline(IIfcPolyline ipItem)
        {
            // The array is pre-sized to the IFC point count, and the points are pushed in file
            // order, which keeps the polyline's direction.
            SarrayMbCartPoint3D points = C3DHelpers.GetPointArray3D(ipItem.Points.Count);
            foreach (var point in ipItem.Points)
            {
                points.push_back(IfcGeometryPrimitivesConverter.convPoint3D(point));
            }
            // A polyline counts as closed when its first and last points compare Equal; for
            // example, (0,0,0),(1,0,0),(0,0,0) is closed, while a single point or an empty list
            // never is.
            bool closed = points.size() > 1 && points.GetElement(0).Equals(points.GetElement(points.size() - 1));
            MbPolyline3D poly = new MbPolyline3D(points, closed);
            MbCurve3D pCurve3D = poly.AsMbCurve3D();
            return pCurve3D;
        }

        private static MbCurve3D convCompositeCurveSegment3D(IIfcCompositeCurveSegment ipCurve)
        {
            MbCurve3D pCurve3D = convCurve3D(ipCurve.ParentCurve);
            // When SameSense is false the converted parent is reversed in place, so the segment
            // runs in the composite's direction; a null parent skips this step.
            if (pCurve3D != null && (!ipCurve.SameSense))
            {
                pCurve3D.Inverse();
            }
            return pCurve3D;
        }

        private static MbCurve3D convCompositeCurveSegment3D(Xbim.Ifc4x3.GeometryResource.IfcCurveSegment iSegment)
        {
            // For the IFC 4x3 segment type the parent curve is converted as it stands, and no
            // sense flag is applied.
            return convCurve3D(iSegment.ParentCurve);
        }

        /// <summary>
        /// Maps the parent curve onto the parameter range 0..ParamLength. Null propagates when the
        /// parent cannot be converted.
        /// </summary>
        private static MbCurve3D convReparametrisedCompositeCurveSegment3D(IIfcReparametrisedCompositeCurveSegment ipItem)
        {
            MbCurve3D parent = convCurve3D(ipItem.ParentCurve);
            if (null == parent)
            {
                return null;
            }
            var parentAsParametricCurve = parent.AsMbReparamCurve3D();
            // If the parent already is a reparametrised curve, its basis curve is wrapped
            // directly, so one reparametrisation does not nest inside another.
            if (null != parentAsParametricCurve)
            {
                var config = new MbReparamCurve3D(parentAsParametricCurve.GetBasisCurve(), 0, (double)ipItem.ParamLength);
                if (!ipItem.SameSense)
                {
                    config.Inverse();                   
                }

                return config.AsMbCurve3D();
            }

            if (!ipItem.SameSense)
            {
                // InverseDuplicate yields a reversed curve, and that reversed curve is the one
                // that gets wrapped.
                parent = parent.InverseDuplicate();
            }
            return new MbReparamCurve3D(parent, 0, (double)ipItem.ParamLength).AsMbCurve3D();
        }

        private static MbCurve3D getCompositeSegment3D(IIfcCompositeCurveSegment iSegment)
        {
            // A reparametrised segment whose parent is itself a composite curve is not converted
            // and falls through to null; callers skip null segments.
            if (iSegment is IIfcReparametrisedCompositeCurveSegment)
            {
                if (!(iSegment.ParentCurve is IIfcCompositeCurve))
                {
                    return convReparametrisedCompositeCurveSegment3D(iSegment as IIfcReparametrisedCompositeCurveSegment);
                }
            }
            else
            {
                // Plain segments go to the converter that honours SameSense.
                return convCompositeCurveSegment3D(iSegment);
            }

            return null;
        }

        private static MbCurve3D getCompositeSegment3D(Xbim.Ifc4x3.GeometryResource.IfcCurveSegment iSegment)
        {
            // This applies the same dispatch to the IFC 4x3 segment type; segments that are not
            // reparametrised go to the overload without sense handling.
            if (iSegment is IIfcReparametrisedCompositeCurveSegment)
            {
                if (!(iSegment.ParentCurve is IIfcCompositeCurve))
                {
                    return convReparametrisedCompositeCurveSegment3D(iSegment as IIfcReparametrisedCompositeCurveSegment); ;
                }
            }
            else
            {
                return convCompositeCurveSegment3D(iSegment);
            }

            return null;
        }


        /// <summary>
        /// Builds a single contour from the first segment, then appends the rest. When the kernel
        /// refuses to append a segment, it first inserts a straight bridge from the end of the
        /// previous segment to the start of the current one, then appends the segment. Returns null
        /// when the first segment fails, when the contour cannot be created, or when either append
        /// after bridging fails. First() throws on an empty segment list.
        /// </summary>
        private static MbCurve3D convExactCompositeCurve(IIfcCompositeCurve ipItem)
        {
            var parent = ipItem.Segments.First();
            var pCurveParent = getCompositeSegment3D(parent);

            if (pCurveParent == null)
            {
                return null;
            }

            MbContour3D contour = null;
            // CreateContour fills the contour through its ref argument, and the contour's curve
            // view becomes the growing result.
            if (action_curve3d_c.CreateContour(pCurveParent, ref contour) != MbResultType.rt_Success)
            {
                return null;
            }

            MbCurve3D result = contour.GetMbCurve3D();

            // Starts at index 1 because segment 0 already seeds the contour.
            for (int i = 1; i < ipItem.Segments.Count; i++)
            {
                var current = ipItem.Segments[i];
                var currentCurve = getCompositeSegment3D(current);
                if (currentCurve == null)
                {
                    // A skipped segment does not update pCurveParent, so the next bridge starts
                    // from the last segment that converted.
                    continue;
                }

                if (action_curve3d_c.AddCurveToContour(currentCurve, result, true) != MbResultType.rt_Success)
                {
                    // Limit point 2 is the end of the previous segment and limit point 1 is the
                    // start of the current one; the bridge line joins these two points.
                    var parentMaxPoint = pCurveParent.GetLimitPoint(2);
                    var currentMinPoint = currentCurve.GetLimitPoint(1);
                    MbCurve3D createdCurve = null;
                    action_curve3d_c.Line(parentMaxPoint, currentMinPoint, ref createdCurve);
                    // If no bridge line could be built, the current segment is left out of the
                    // contour, but it still becomes pCurveParent below.
                    if (createdCurve != null)
                    {
                        if (action_curve3d_c.AddCurveToContour(createdCurve, result, true) != MbResultType.rt_Success)
                        {
                            return null;
                        }

                        if (action_curve3d_c.AddCurveToContour(currentCurve, result, true) != MbResultType.rt_Success)
                        {
                            return null;
                        }
                    }
                }

                // Tracks the last converted segment so the next bridge starts where it ends.
                pCurveParent = currentCurve;
            }

            return result;
        }

        public static MbContour3D convCompositeCurve(IIfcCompositeCurve ipItem)
        {
            // Every convertible segment is appended in order, and there is no gap bridging; an
            // empty or fully unconvertible segment list returns an empty contour rather than null.
            MbContour3D result = new MbContour3D();
            foreach (var curve3d in ipItem.Segments)
            {
                MbCurve3D pCurveParent = getCompositeSegment3D(curve3d);
                if (pCurveParent != null)
                {
                    result.AddSegment(pCurveParent, true, Net.Math.DefaultMathVersion());
                }
            }

            return result;
        }

        private static MbCurve3D convIndexedPolyCurveNew(IIfcIndexedPolyCurve indexedPolyCurve)
        {
            // Only 3D point lists are read; a list that is not IIfcCartesianPointList3D, or one
            // with no coordinates, yields null.
            var cartesianPointList3D = indexedPolyCurve.Points as IIfcCartesianPointList3D;
            if (null == cartesianPointList3D
                || cartesianPointList3D.CoordList.Any() == false)
            {
                return null;
            }

            SarrayMbCartPoint3D points = C3DHelpers.GetPointArray3D(cartesianPointList3D.CoordList.Count);
            foreach (var point in cartesianPointList3D.CoordList)
            {
                // Each coordinate tuple supplies x, y and z from its first three entries.
                points.push_back(new MbCartPoint3D((double)point[0], (double)point[1], (double)point[2]));
            }

            // With no segment indices, the curve is one polyline through all points in order, and
            // it is closed when its first and last points are equal.
            if (indexedPolyCurve.Segments.Any() == false)
            {
                bool closed = points.size() > 1 && points.GetElement(0).Equals(points.GetElement(points.size() - 1));
                MbPolyline3D pPolyline3D = new MbPolyline3D(points, closed);
                MbCurve3D pCurve3D = pPolyline3D.AsMbCurve3D();
                return pCurve3D;
            }
            else
            {
                MbContour3D contour = new MbContour3D();
                foreach (IIfcSegmentIndexSelect item in indexedPolyCurve.Segments)
                {
                    if (item is IfcLineIndex)
                    {
                        IfcLineIndex lineIndex = (IfcLineIndex)(item);
                        // The index list must be a List of IfcPositiveInteger with at least two
                        // entries; otherwise the whole curve becomes null.
                        var lineIndexes = lineIndex.Value as List<IfcPositiveInteger>;
                        if (lineIndexes == null || lineIndexes.Count <= 1)
                        {
                            return null;
                        }
                        // IFC indices are one-based, and a single out-of-range index discards the
                        // whole curve, not just this segment.
                        if (lineIndexes.Any(i => !isPointIndexInRange((long)i.Value, points)))
                        {
                            return null;
                        }

                        // Converts each one-based index to a zero-based element; for example,
                        // index 1 reads element 0.
                        var pointsInSegment = lineIndexes.Select(i => (int)(long)i.Value).Select(x => points.GetElement((ulong)(x - 1))).ToList();
                        // Consecutive index pairs become line segments; for example, indices
                        // (1,2,3) give the segments 1→2 and 2→3.
                        for (int i = 0; i + 1 < pointsInSegment.Count(); ++i)
                        {
                            MbLineSegment3D aSegment3D = new MbLineSegment3D(pointsInSegment[i], pointsInSegment[i + 1]);
                            contour.SegmentsAdd(aSegment3D.GetMbCurve3D());
                        }
                    }
                    else if (item is IfcArcIndex)
                    {
                        IfcArcIndex lineIndex = (IfcArcIndex)(item);
                        var arcIndexes = lineIndex.Value as List<IfcPositiveInteger>;
                        // An arc index needs exactly three points: start, a point on the arc, and
                        // end.
                        if (arcIndexes == null || arcIndexes.Count != 3)
                        {
                            return null;
                        }
                        long i1 = (long)arcIndexes[0];
                        long i2 = (long)arcIndexes[1];
                        long i3 = (long)arcIndexes[2];
                        if (!isPointIndexInRange(i1, points) || !isPointIndexInRange(i2, points)
                            || !isPointIndexInRange(i3, points))
                        {
                            return null;
                        }

                        // The arc is built through the three points that the one-based indices
                        // select, each reduced by one.
                        MbArc3D ptrArc = MbArc3D.Create(points.GetElement((ulong)(i1 - 1 )), points.GetElement((ulong)(i2 - 1)),
                            points.GetElement((ulong)(i3 - 1)), 1, false);

                        contour.SegmentsAdd(ptrArc.GetMbCurve3D());
                    }
                }

                // Segment kinds other than line and arc indices are skipped without error.
                return contour.AsMbCurve3D();
            }
        }

        private static MbCurve3D convTrimmedCurve(IIfcTrimmedCurve ipItem, ICollection<Enum> creationErrorDetails = null)
        {
            // The basis curve is converted first, because trim parameters and point projections
            // are computed on the kernel curve.
            var pCurve = convCurve3D(ipItem.BasisCurve, creationErrorDetails);
            if (null == pCurve)
            {
                return null;
            }

            // Parameter trims are preferred for every master representation except CARTESIAN,
            // including UNSPECIFIED.
            bool preferParams = (ipItem.MasterRepresentation != IfcTrimmingPreference.CARTESIAN);

            double param1;
            if (!getTrimmPoint(ipItem.Trim1.ToList(), out param1, ipItem, pCurve, preferParams, creationErrorDetails))
            {
                return null;
            }
            double param2;
            if (!getTrimmPoint(ipItem.Trim2.ToList(), out param2, ipItem, pCurve, preferParams, creationErrorDetails))
            {
                return null;
            }

            // On non-periodic curves the parameter order must match SenseAgreement, and equal
            // parameters give null. For example, sense true with param1 = 5 and param2 = 2 is
            // rejected. Periodic curves skip these checks because their parameters can wrap.
            if (!pCurve.IsPeriodic())
            {
                if (ipItem.SenseAgreement.Value == true && param2 < param1)
                {
                    return null;
                }
                if (ipItem.SenseAgreement.Value == false && param1 < param2)
                {
                    return null;
                }

                if (System.Math.Abs(param1 - param2) < double.Epsilon)
                {
                    return null;
                }
            }

            // SenseAgreement becomes the trim direction, +1 for true and -1 otherwise.
            return pCurve.Trimmed(param1, param2, ipItem.SenseAgreement == true ? 1 : -1, false);
        }

        private static MbCurve3D convBSplineCurveWithKnots(IIfcBSplineCurveWithKnots bSplineCurveWithKnots)
        {
            // The control points are converted in order. The knots, weights, degree and periodic
            // flag come from the shared helper, and a failure there returns null.
            SarrayMbCartPoint3D poly = C3DHelpers.GetPointArray3D(bSplineCurveWithKnots.ControlPointsList.Count);
            foreach (IIfcCartesianPoint pIfcPoint in bSplineCurveWithKnots.ControlPointsList)
            {
                poly.push_back(IfcGeometryPrimitivesConverter.convPoint3D(pIfcPoint));
            }

            SarrayDouble knots, weights;
            ulong degree;
            Boolean periodic;
            if(!IfcHelpers.GetBSplineCurveWithKnotsParametersCommon(bSplineCurveWithKnots, out knots, out weights, out degree,
                    out periodic))
            {
                return null;
            }
            
            MbCurve3D pCurve3D = null;
            // The kernel's NURBS builder signals failure through its result code, and any code
            // other than success gives null.
            if (action_curve3d_c.NurbsCurve(poly, knots, degree, weights, periodic, ref pCurve3D) != MbResultType.rt_Success)
            {
                return null;
            }
            return pCurve3D;
        }

        private static MbCurve3D convBSplineCurve(IIfcBSplineCurve ipItem)
        {
            //Alike convBSplineCurveWithKnots

            SarrayMbCartPoint3D poly = C3DHelpers.GetPointArray3D(ipItem.ControlPointsList.Count);
            // Builds a NURBS-type spline from the control points and the closed flag alone;
            // degree, knot and weight data are not passed to the kernel.
            foreach (IIfcCartesianPoint pIfcPoint in ipItem.ControlPointsList)
            {
                poly.push_back(IfcGeometryPrimitivesConverter.convPoint3D(pIfcPoint));
            }

            Boolean periodic = ipItem.ClosedCurve.Value;
            MbCurve3D pCurve3D = null;
            if (action_curve3d_c.SplineCurve(poly, periodic, MbeSpaceType.st_Nurbs3D, ref pCurve3D) != MbResultType.rt_Success)
            {
                return null;
            }
            return pCurve3D;
        }

        private static MbCurve3D convOffsetCurve3D(IIfcOffsetCurve3D ipItem)
        {
            MbCurve3D pBasis = convCurve3D(ipItem.BasisCurve);
            if (null == pBasis)
            {
                return null;
            }

            double offset = (double)ipItem.Distance;

            // An offset smaller than 1e-8 in magnitude returns the basis curve unchanged.
            if (System.Math.Abs(offset) < 1e-8)
            {
                return pBasis;
            }

            // If the basis curve is already an offset curve, the two offsets are summed and
            // applied to its underlying basis, so offsets do not nest; for example, an existing
            // offset of (0,0,2) plus RefDirection (0,0,1) times 3 gives (0,0,5).
            var pOffset = pBasis.AsMbOffsetCurve3D();
            if (null != pOffset)
            {
                MbVector3D refDirection = IfcGeometryPrimitivesConverter.convDirection3D(ipItem.RefDirection);
                // Multiplication scales the reference direction in place by the signed distance,
                // so a negative distance offsets the curve the opposite way.
                refDirection.Multiplication(offset);
                
                MbVector3D to = pOffset.GetOffsetVector().Addition(refDirection);
                return new MbOffsetCurve3D(pOffset.GetBasisCurve(), to, true, true, Net.Math.DefaultMathVersion()).AsMbCurve3D();
            }
            else
            {
                MbVector3D refDirection = IfcGeometryPrimitivesConverter.convDirection3D(ipItem.RefDirection);
                refDirection.Multiplication(offset);
                return new MbOffsetCurve3D(pBasis, refDirection, true, true, Net.Math.DefaultMathVersion()).AsMbCurve3D();
            }
        }
        /// <summary>
        /// Only swept disk solids are handled, and their directrix is converted; any other
        /// representation item returns null.
        /// </summary>
        public static MbCurve3D ConvertSweptCurve(IIfcRepresentationItem iItem)
        {
            var disk = iItem as IIfcSweptDiskSolid;
            if (null == disk)
            {
                return null;
            }

            return convCurve3D(disk.Directrix);
        }

        #region Public methods
        /// <summary>
        /// Order matters where the interfaces overlap: the more specific B-spline checks come
        /// before IIfcBSplineCurve, so each curve takes the first branch it matches.
        /// </summary>
        public static MbCurve3D convCurve3D(IIfcCurve ipCurve, ICollection<Enum> creationErrorDetails = null)
        {
            if (ipCurve is IIfcRationalBSplineCurveWithKnots)
            {
                return convBSplineCurveWithKnots((IIfcBSplineCurveWithKnots)ipCurve);
            }

            if (ipCurve is IIfcBSplineCurveWithKnots)
            {
                return convBSplineCurveWithKnots((IIfcBSplineCurveWithKnots)ipCurve);
            }

            if (ipCurve is IIfcBSplineCurve)
            {
                return convBSplineCurve((IIfcBSplineCurve)ipCurve);
            }

            // IFC 4x3 clothoids and gradient curves are rejected with NotSupportedException before
            // the composite and other checks run.
            if (ipCurve is Xbim.Ifc4x3.GeometryResource.IfcClothoid)
            {
                throw new NotSupportedException();
            }

            if (ipCurve is Xbim.Ifc4x3.GeometryResource.IfcGradientCurve)
            {
                throw new NotSupportedException();
            }

            if (ipCurve is IIfcCompositeCurve)
            {
                // Composite curves are always returned as a contour's curve view, even when no
                // segment could be converted.
                return convCompositeCurve((IIfcCompositeCurve)ipCurve).AsMbCurve3D();
            }

            if (ipCurve is IIfcIndexedPolyCurve)
            {
                return convIndexedPolyCurveNew((IIfcIndexedPolyCurve)ipCurve);
            }

            if (ipCurve is IIfcPolyline)
            {
                return convIfcPolyline((IIfcPolyline)ipCurve);
            }

            if (ipCurve is IIfcTrimmedCurve)
            {
                return convTrimmedCurve((IIfcTrimmedCurve)ipCurve, creationErrorDetails);
            }

            if (ipCurve is IIfcCircle)
            {
                return convCircle((IIfcCircle)ipCurve);
            }

            if (ipCurve is IIfcEllipse)
            {
                return convEllipse((IIfcEllipse)ipCurve);
            }

            if (ipCurve is IIfcLine)
            {
                return convLine((IIfcLine)ipCurve);
            }

            if (ipCurve is IIfcOffsetCurve3D)
            {
                return convOffsetCurve3D((IIfcOffsetCurve3D)ipCurve);
            }

            // Any curve kind not matched above throws rather than returning null.
            throw new NotSupportedException();
        }
        #endregion

        #region Private

        private static bool isPointIndexInRange(long oneBasedIndex, SarrayMbCartPoint3D points)
        {
            // Valid one-based indices run from 1 to the point count; with 4 points, 0 and 5 are
            // rejected.
            return oneBasedIndex >= 1 && (ulong)oneBasedIndex <= points.size();
        }

        /// <summary>
        /// Resolves one trim list to a parameter on the kernel curve. When several points or
        /// parameters appear in the list, the last of each kind wins.
        /// </summary>
        private static bool getTrimmPoint(List<IIfcTrimmingSelect> iTrim, out double param, IIfcTrimmedCurve ipItem, 
            MbCurve3D pCurve, bool preferParams, ICollection<Enum> creationErrorDetails)
        {
            IIfcCartesianPoint cartesianPoint = null;
            double? dParam = null;
            foreach (var trimmingSelect in iTrim)
            {
                var ptr = trimmingSelect as IIfcCartesianPoint;
                if (null != ptr)
                {
                    cartesianPoint = ptr;
                }
                else if (trimmingSelect is IfcParameterValue)
                {
                    IfcParameterValue val = (IfcParameterValue)trimmingSelect;
                    dParam = (double)val;
                }
            }

            if (dParam != null)
            {
                // A parameter is used when parameters are preferred or when no point is given; its
                // value goes through the converter built with the model's angle-to-radians factor.
                if ((preferParams || null == cartesianPoint))
                {
                    var paramConverter = new BimTrimParamConverter(ipItem.Model.ModelFactors.AngleToRadiansConversionFactor);
                    paramConverter.SetTrimm(dParam.Value);
                    param = paramConverter.Trim(pCurve);
                    return true;
                }
            }
            
            if (null == cartesianPoint)
            {
                // A trim with no usable parameter and no point throws instead of returning false.
                throw new Exception("Cannot trim 3d point");
            }
            else
            {
                MbCartPoint3D point = IfcGeometryPrimitivesConverter.convPoint3D(cartesianPoint);
                // param must be set before any return, because the failure path below leaves it at
                // 0.
                param = 0;
                // A trim point more than 1 model unit away from the curve adds an error code, when
                // the collection is provided, and returns false, which makes the trimmed curve
                // null.
                if (pCurve.DistanceToPoint(point) > 1)
                {
                    if (creationErrorDetails != null)
                    {
                        creationErrorDetails.Add(PilotSpecialErrorCodes.IncorrectTrimPointsInIfcTrimmedCurveSourceError);
                    }
                    return false;
                }
                else
                {
                    // Otherwise the point is projected onto the curve, and the projection's
                    // success becomes the result.
                    return pCurve.NearPointProjection(point, ref param, false);
                }
            }

        }


        #endregion
    }
}
