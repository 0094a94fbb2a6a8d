/*
 * Converts IFC curve entities from an Xbim model into C3D 2D curves and contours. convCurve2D is
 * the dispatcher: it matches the IFC curve type and passes it to a private converter. Several of
 * these converters (trimmed, offset, composite and segment converters) call back into convCurve2D
 * for their basis or parent curve, so conversion recurses down the IFC curve tree. An unsupported
 * type or a failed step yields null, which composite conversion skips and the other converters
 * pass upward. convContour2D builds closed contours on top of this, and for composite curves it
 * uses MakeClosedContour and its helpers to join segments across small gaps.
 */
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.RepresentationResource;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{

    /// <summary>
    /// Класс-помощник для конвертации IfcCurve в 2D кривые C3D
    /// </summary>
    public class IfcCurve2DConverter
    {

        /// <summary>
        ///  !!!! Переводит параметризованный сегмент в кривую Mb 2D сегмент.
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        public static Net.MbCurve getCompositeSegment2D(IIfcCompositeCurveSegment segment)
        {
            // A reparametrised segment whose parent is itself a composite curve hits the break and
            // falls through to the final return null, so such segments are dropped by every caller
            // shown here. All other segment kinds go to the plain segment converter.
            switch (segment)
            {
                case IIfcReparametrisedCompositeCurveSegment reparam:

                    // компонентный сегмент 
                    if (reparam.ParentCurve is IIfcCompositeCurve)
                    {
                        break;
                    }
                    // Only reached for reparametrised segments whose parent curve is not
                    // composite.
                    return convReparametrisedCompositeCurveSegment2D(reparam);

                default:
                    return convCompositeCurveSegment2D(segment);
            }
            
            return null;
        }

        /// <summary>
        /// Преобразует репараметризованный сегмент составной кривой
        /// </summary>
        /// <param name="reparametrisedCompositeCurveSegment"></param>
        /// <returns></returns>
        static Net.MbCurve convReparametrisedCompositeCurveSegment2D(IIfcReparametrisedCompositeCurveSegment reparametrisedCompositeCurveSegment)
        {
            // The parent curve is converted recursively; an unconvertible parent makes the whole
            // segment null.
            var v = convCurve2D(reparametrisedCompositeCurveSegment.ParentCurve);
            if (null == v)
                return null;

            // Two paths follow. If the converted curve is already a reparametrised curve, its
            // basis curve is rewrapped so that the wrappers do not nest. Otherwise the curve
            // itself is wrapped.
            var rrc = v.AsMbReparamCurve();
            if (rrc != null)
            {
                // On this branch the direction is flipped in place on the existing reparametrised
                // curve before its basis is taken.
                if (!(bool)reparametrisedCompositeCurveSegment.SameSense.Value)
                {
                    rrc.Inverse(null);
                }

                // The new wrapper maps the basis curve onto the parameter range 0 to ParamLength.
                // For example, ParamLength 5 gives the range [0, 5].
                var kr = new Net.MbReparamCurve(rrc.GetBasisCurve(), 0d, (double)reparametrisedCompositeCurveSegment.ParamLength.Value);
                return kr.AsMbCurve();
            }

            // On this branch a reversed copy is taken instead of modifying v in place.
            if (!(bool)reparametrisedCompositeCurveSegment.SameSense.Value)
            {
                v = v.InverseDuplicate();
            }

            // Same 0 to ParamLength wrapping as above, applied to the possibly reversed curve.
            var kri = new Net.MbReparamCurve(v, 0d, (double)reparametrisedCompositeCurveSegment.ParamLength.Value);
            return kri.AsMbCurve();
        }

        /// <summary>
        /// Преобразует обычный сегмент составной кривой
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        static Net.MbCurve convCompositeCurveSegment2D(IIfcCompositeCurveSegment segment)
        {
            Net.MbCurve res = null;

            // The segment's own geometry comes from the recursive converter; no reparametrisation
            // is applied here.
            var v = convCurve2D(segment.ParentCurve);
            if (null != v)
            {
                // A segment that runs against its parent curve is reversed in place on the freshly
                // converted curve.
                if (!(bool)segment.SameSense.Value)
                {
                    v.Inverse(null);
                }
                res = v;
            }
            return res;
        }

        /// <summary>
        /// Преобразует BSplineCurveWithKnots
        /// </summary>
        /// <param name="bSplineCurveWithKnots"></param>
        /// <returns></returns>
        static Net.MbCurve convBSplineCurveWithKnots(IIfcBSplineCurveWithKnots bSplineCurveWithKnots)
        {
            // The array is sized up front to the control-point count, and points are then appended
            // in IFC order.
            var arPoints = C3DHelpers.GetPointArray2D(bSplineCurveWithKnots.ControlPointsList.Count);

            foreach (var point in bSplineCurveWithKnots.ControlPointsList)
            {
                arPoints.push_back(IfcGeometryPrimitivesConverter.convPoint2D(point));
            }

            // The helper supplies the knot and weight data (scalars), the degree-related value m,
            // the point count and the periodic flag. If it fails, the curve is not built and null
            // is returned.
            if (!IfcHelpers.GetBSplineCurveWithKnotsParametersCommon(bSplineCurveWithKnots, out var scalars, out var m, out var nPoints, out var isPeriodic))
                return null;

            Net.MbCurve curve = null;
            // Any result other than mrOK from the NURBS builder is reported as null rather than as
            // a partial curve.
            if (Net.action_curve_c.NurbsCurve(arPoints, scalars, nPoints, m, isPeriodic, ref curve) != Net.MbResultType.mrOK)
                return null;

            return curve;
        }

        /// <summary>
        /// Преобразует BSplineCurve
        /// </summary>
        /// <param name="bSplineCurve"></param>
        /// <returns></returns>
        static Net.MbCurve convBSplineCurve(IIfcBSplineCurve bSplineCurve)
        {
            // Handles B-splines that reached this case without matching the knots case in
            // convCurve2D.
            var arPoints = C3DHelpers.GetPointArray2D(bSplineCurve.ControlPointsList.Count);

            foreach (var point in bSplineCurve.ControlPointsList)
            {
                arPoints.push_back(IfcGeometryPrimitivesConverter.convPoint2D(point));
            }

            // The flag is true when ClosedCurve converts to 1 (true; unknown stays open). It is passed as the closed argument
            // of SplineCurve. Only the control points go into SplineCurve; degree and form are not
            // passed.
            var closed = (int)bSplineCurve.ClosedCurve.Value == 1;

            Net.MbCurve mbCurve = null;
            // The spline is built as a planar curve; a non-OK result becomes null.
            return Net.action_curve_c.SplineCurve(arPoints, closed, Net.MbePlaneType.pt_Plane, ref mbCurve) == Net.MbResultType.mrOK ? mbCurve : null;
        }


        /// <summary>
        /// Преобразует CompositeCurve
        /// </summary>
        /// <param name="compositeCurve"></param>
        /// <returns></returns>
        static Net.MbCurve convCompositeCurve(IIfcCompositeCurve compositeCurve)
        {
            // The contour is marked closed before any segments are added. The later CheckClosed
            // call then re-evaluates closure from the actual end points.
            var contour = new Net.MbContour();
            contour.InitClosed(true);
            // Обходим сегменты кривой
            foreach (var segment in compositeCurve.Segments)
            {
                // Segments that convert to null are skipped, so the contour may have gaps where
                // the IFC curve did not.
                var curve = getCompositeSegment2D(segment);
                if (curve != null)
                {
                    contour.AddSegment(curve);
                }

            }
            // Closure is decided with a tight 1e-6 tolerance. No gap bridging happens here, unlike
            // the 0.5 tolerance used in convContour2D.
            contour.CheckClosed(1e-06);
            return contour.AsMbCurve();
        }

        /// <summary>
        /// Преобразует IndexedPolyCurveNew
        /// </summary>
        /// <param name="indexedPolyCurve"></param>
        /// <returns></returns>
        static Net.MbCurve convIndexedPolyCurveNew(IIfcIndexedPolyCurve indexedPolyCurve)
        {
            // Only 2D point lists are handled; any other point list type, or an empty coordinate
            // list, makes the curve null.
            var cartPointList = indexedPolyCurve.Points as IIfcCartesianPointList2D;

            // Создаём список точек
            if (cartPointList == null || cartPointList.CoordList.Any() == false)
            {
                return null;
            }
            List<Net.MbCartPoint> points = new List<Net.MbCartPoint>(cartPointList.CoordList.Count);
            foreach (var coordinate in cartPointList.CoordList)
            {
                // Only the first two coordinates of each entry are read, as x and y.
                points.Add(new Net.MbCartPoint(coordinate[0].Value, coordinate[1].Value));
            }

            // Если нет сегментов, то создаём контур по точкам
            if (!indexedPolyCurve.Segments.Any())
            {
                // With no segment list the points form one polyline. It counts as closed when its
                // first and last points coincide within 1e-5, and a single point never counts as
                // closed.
                bool isClosed = points.Count > 1 && points.First().IsSame(points.Last(), 1e-05);
                return IfcHelpers.Create2DContourByPoints(points, isClosed, 1e-08);
            }

            // Если есть сегменты, то заполняем их
            return ConvertPointsWithSeg(indexedPolyCurve, points);
        }

        /// <summary>
        /// Преобразует точки и их сегменты к MbCurve.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        static Net.MbCurve ConvertPointsWithSeg(IIfcIndexedPolyCurve curve, List<Net.MbCartPoint> points)
        {
            // One contour collects every line and arc segment in listed order. Any malformed
            // segment entry aborts the whole conversion with null.
            Net.MbContour one = new Net.MbContour();
            one.InitClosed(true);
            foreach (IIfcSegmentIndexSelect item in curve.Segments)
            {
                // A line index is a run of point indices that produces consecutive straight
                // pieces.
                if (item is IfcLineIndex line)
                {
                    // список пар точек линии
                    var lineValues = line.Value as List<IfcPositiveInteger>;
                    // At least two indices are needed to form a piece.
                    if (lineValues == null || lineValues.Count <= 1)
                    {
                        return null;
                    }

                    //преобразуем список пар точек в список точек
                    var lineValuesInts = lineValues.Select(i => (int)(long)i.Value).ToList();
                    // IFC indices are 1-based, hence x - 1. For example, indices [1, 3, 4] select
                    // points[0], points[2] and points[3].
                    var linePoints = lineValuesInts.Select(x => points[x - 1]).ToList();
                    // n indices give n - 1 line segments. For example, [1, 3, 4] gives the pieces
                    // 1→3 and 3→4.
                    for (int i = 0; i < linePoints.Count() - 1; i++)
                    {
                        var lin = new Net.MbLineSegment(linePoints[i], linePoints[i + 1]);
                        one.AddSegment(lin.GetMbCurve());
                    }

                }
                if (item is IfcArcIndex arc)
                {
                    // список 3 точек для дуги
                    var arcList = arc.Value as List<IfcPositiveInteger>;
                    
                    // An arc index must hold exactly three indices: start, a point on the arc, and
                    // end.
                    if (arcList == null || (arcList.Count < 3 || arcList.Count > 3))
                    {
                        return null;
                    }
                    int start = (int)(long)arcList[0];
                    int mid = (int)(long)arcList[1];
                    int end = (int)(long)arcList[2];

                    // The arc is the three-point arc through start, mid and end, again with
                    // 1-based indices shifted down by one.
                    var arcA = Net.MbArc.Create(points[start - 1], points[mid - 1], points[end - 1]);
                    one.AddSegment(arcA.GetMbCurve());
                }
            }
            // Closure is rechecked at 1e-5 after all pieces are added.
            one.CheckClosed(1e-05);
            return one.AsMbCurve();
        }

        /// <summary>
        /// Преобразует IIfcCurve в Контур
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static Net.MbContour convContour2D(IIfcCurve curve) 
        {
            // Both branches aim at a closed contour. Composite curves are joined segment by
            // segment, and other curves are converted whole and then gap-repaired.
            switch (curve)
            {
                case IIfcCompositeCurve compositeCurve:

                    var segments = new List<Net.MbCurve>();
                    foreach (var segment in compositeCurve.Segments)
                    {
                        // Segments that fail to convert are left out before joining, so
                        // MakeClosedContour only sees non-null pieces.
                        var curve2d = getCompositeSegment2D(segment);
                        if (curve2d != null)
                        {
                            segments.Add(curve2d);
                        }
                    }

                    // The 0.5 tolerance is the largest end-to-start gap MakeClosedContour will
                    // bridge by moving end points. This returns null if some segment cannot be
                    // attached in either direction.
                    return MakeClosedContour(segments, 0.5);


                default:
                    var mbCurve = convCurve2D(curve);
                    if (mbCurve == null)
                        return null;

                    // If the converted curve is already a contour (for example from a polyline or
                    // a composite source), it is repaired directly rather than wrapped.
                    var resContour = mbCurve.AsMbContour();
                    if (resContour != null)
                    {
                        // Gaps up to 0.5 are removed before closure is checked with the same 0.5
                        // tolerance.
                        Net.contour_graph_c.RemoveContourGaps(resContour, 0.5, true, true);
                        resContour.CheckClosed(0.5);
                        return resContour;
                    }
                    else
                    {
                        // A single non-contour curve, such as a circle or trimmed arc, is wrapped
                        // as the only segment of a new contour and then repaired the same way.
                        var contour = new Net.MbContour();
                        contour.InitClosed(true);
                        contour.AddSegment(mbCurve);

                        Net.contour_graph_c.RemoveContourGaps(contour, 0.5, true, true);
                        contour.CheckClosed(0.5);

                        return contour;
                    }
            }
        }

        /// <summary>
        /// Преобразует Line
        /// </summary>
        /// <param name="ipItem"></param>
        /// <returns></returns>
        static Net.MbCurve convLine(IIfcLine ipItem)
        {
            var point = IfcGeometryPrimitivesConverter.convPoint2D(ipItem.Pnt);
            var vector = IfcGeometryPrimitivesConverter.convVector2D(ipItem.Dir);
            // The line passes through Pnt along Dir, converted to a 2D point and vector.
            return new Net.MbLine(point, vector).AsMbCurve();
        }

        /// <summary>
        /// Преобразует OffsetCurve2D
        /// </summary>
        /// <param name="ipItem"></param>
        /// <returns></returns>
        static Net.MbCurve convOffsetCurve2D(IIfcOffsetCurve2D ipItem)
        {
            // The basis curve is converted recursively; failure there makes the offset null.
            var pBCurve = convCurve2D(ipItem.BasisCurve);
            if (null == pBCurve)
                return null;

            // Offsets below 1e-8 in magnitude are treated as zero, and the basis curve is returned
            // unchanged.
            if (Math.Abs((double)ipItem.Distance.Value) < 1e-08)
            {
                // нулевая кривая 
                return pBCurve;
            }

            // When the basis is itself an offset curve, the two distances are summed onto its
            // basis instead of nesting. For example, an inner offset of 2 plus this offset of 3
            // gives a single offset of 5.
            var pOffsetCurve = pBCurve.AsMbOffsetCurve();
            if (pOffsetCurve != null)
            {
                var distance = pOffsetCurve.GetDistance();
                return new Net.MbOffsetCurve(pOffsetCurve.GetBasisCurve(),
                    distance + (double)ipItem.Distance.Value, true).AsMbCurve();

            }

            return new Net.MbOffsetCurve(pBCurve, (double)ipItem.Distance.Value, true ).AsMbCurve();
        }

        /// <summary>
        /// Преобразует Ellipse
        /// </summary>
        /// <param name="ipItem"></param>
        /// <returns></returns>
        static Net.MbCurve convEllipse(IIfcEllipse ipItem)
        {
            // Only 2D placements are supported for ellipses; any other placement returns null.
            if (ipItem.Position is IIfcAxis2Placement2D axis2placement2d)
            {
                // SemiAxis1 and SemiAxis2 become the two radii of a full elliptical arc placed by
                // the converted 2D axis placement.
                return new Net.MbArc((double)ipItem.SemiAxis1.Value, (double)ipItem.SemiAxis2.Value,
                        IfcGeometryPrimitivesConverter.convPlacement2D(axis2placement2d)).AsMbCurve();
            }

            return null;
        }

        /// <summary>
        /// Преобразует Circle
        /// </summary>
        /// <param name="ipItem"></param>
        /// <returns></returns>
        static Net.MbCurve convCircle(IIfcCircle ipItem)
        {
            // A circle is built as an MbArc with equal radii. Both 2D and 3D placements are
            // accepted, with the 3D placement converted into a 2D one; any other placement returns
            // null.
            switch (ipItem.Position)
            {
                case IIfcAxis2Placement2D axis2placement2d:
                    return new Net.MbArc((double)ipItem.Radius.Value, (double)ipItem.Radius.Value,
                        IfcGeometryPrimitivesConverter.convPlacement2D(axis2placement2d)).AsMbCurve();

                case IIfcAxis2Placement3D axis2placement3d:
                    return new Net.MbArc((double)ipItem.Radius.Value, (double)ipItem.Radius.Value,
                        IfcGeometryPrimitivesConverter.convPlacement3DTo2D(axis2placement3d)).AsMbCurve();
            }

            return null;
        }

        /// <summary>
        /// Преобразует Polyline
        /// </summary>
        /// <param name="ipItem"></param>
        /// <returns></returns>
        static Net.MbCurve convPolyline(IIfcPolyline ipItem)
        {
            List<Net.MbCartPoint> arPoints = new List<Net.MbCartPoint>();

            Net.MbCartPoint pLastPoint = null;
            // Consecutive points within 1e-6 of each other are collapsed to one. For example, A,
            // A, B, C, A becomes A, B, C, A.
            foreach (var point in ipItem.Points)
            {
                var pt = IfcGeometryPrimitivesConverter.convPoint2D(point);

                if (pLastPoint != null && pLastPoint.IsSame(pt, 1e-06))
                {
                    continue;
                }

                arPoints.Add(pt);
                pLastPoint = pt;
            }
            // Fewer than two distinct points cannot form a polyline, so null is returned.
            if (arPoints.Count < 2)
            {
                return null;
            }
            // A polyline whose first and last points coincide is closed. The duplicate last point
            // is removed, so A, B, C, A becomes the closed contour A, B, C.
            var closed = arPoints.First().IsSame(arPoints.Last(), 1e-06);
            if (closed)
            {
                arPoints.RemoveAt(arPoints.Count - 1);
            }
            
            return IfcHelpers.Create2DContourByPoints(arPoints, closed, 1e-06);
        }

       
        /// <summary>
        /// Преобразует TrimmedCurve
        /// </summary>
        /// <param name="ipItem"></param>
        /// <returns></returns>
        static Net.MbCurve convTrimmedCurve(IIfcTrimmedCurve ipItem)
        {
            // The basis curve is converted first; both its type and the converted curve are needed
            // to turn the trim values into curve parameters.
            var pCurve = convCurve2D(ipItem.BasisCurve);

            if (null == pCurve)
                return null;

            // множитель параметра
            double parameterFactor = 1.0;

            // For conics, IFC parameters are angles in the model's angle unit, so they are scaled
            // to radians. For example, with degrees the factor is π/180, and a parameter of 90
            // becomes π/2.
            if (ipItem.BasisCurve is IIfcConic)
            {
                // параметр - угол в градусах нужно преобразовать в радианы
                // см. документацию ifc.
                parameterFactor = ipItem.Model.ModelFactors.AngleToRadiansConversionFactor;
            }

            // For lines, an IFC parameter is a multiple of the direction vector, so it is scaled
            // by that vector's length. For example, Dir of length 2 and parameter 3 give a
            // distance of 6.
            if (ipItem.BasisCurve is IIfcLine pLine)
            {
                // параметр - длина (угол указывать нельзя), вычислим длину вектора
                parameterFactor = (double)pLine.Dir.Magnitude.Value;
            }

            // With CARTESIAN preference, a trim point wins over a trim parameter when both are
            // given; otherwise the parameter wins.
            bool trimCartesian = ipItem.MasterRepresentation == IfcTrimmingPreference.CARTESIAN;
            // Turns one trim select list into a curve parameter. If the list has several points or
            // parameters, the last one of each kind is kept.
            double LocalTrimParam2D(List<IIfcTrimmingSelect> iTrim)
            {
                // Local function
                IIfcCartesianPoint point = null;
                IfcParameterValue? param = null;
                foreach (IIfcTrimmingSelect item in iTrim)
                {
                    if (item is IIfcCartesianPoint)
                    {
                        point = (IIfcCartesianPoint)item;
                    }
                    else if (item is IfcParameterValue)
                    {
                        var v = (IfcParameterValue)item;
                        param = v;
                    }
                }

                // The parameter path applies the unit factor. It is used unless CARTESIAN
                // preference is set and a point is present.
                if (param.HasValue)
                {
                    if (!trimCartesian || point == null)
                    {
                        return parameterFactor * ((double)param);
                    }
                }

                // Reached when no usable parameter exists and there is no point either; conversion
                // stops with an exception instead of returning null.
                if (point == null)
                {
                    throw new Exception("cartesian point is null");
                }

                var ifcCartesianPoint = IfcGeometryPrimitivesConverter.convPoint2D(point);
                // The point is projected onto the converted curve, which yields a curve parameter
                // directly, so no unit factor applies on this path.
                return pCurve.PointProjection(ifcCartesianPoint);
            }

            double p1 = LocalTrimParam2D(ipItem.Trim1.ToList());
            double p2 = LocalTrimParam2D(ipItem.Trim2.ToList());

            // SenseAgreement selects the direction of travel between p1 and p2: 1 follows the
            // basis curve, -1 runs against it.
            return pCurve.Trimmed(p1, p2, (bool)ipItem.SenseAgreement.Value ? 1 : -1, false);
        }
        
        /// <summary>
        /// Преобразует IIfcCurve
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static Net.MbCurve convCurve2D(IIfcCurve curve)
        {
            // Case order matters. The knots cases must precede the general IIfcBSplineCurve case,
            // because a curve with knots also matches that interface. The rational variant is
            // handled by the same knots converter.
            switch (curve)
            {
                case IIfcRationalBSplineCurveWithKnots _:
                case IIfcBSplineCurveWithKnots _:
                    return convBSplineCurveWithKnots((IIfcBSplineCurveWithKnots)curve);

                case IIfcBSplineCurve bSplineCurve:
                    return convBSplineCurve(bSplineCurve);

                case IIfcCompositeCurve compositeCurve:
                    return convCompositeCurve(compositeCurve);

                case IIfcIndexedPolyCurve indexedPolyCurve:
                    return convIndexedPolyCurveNew(indexedPolyCurve);

                case IIfcPolyline polyLine:
                    return convPolyline(polyLine);

                case IIfcTrimmedCurve trimmedCurve:
                    return convTrimmedCurve(trimmedCurve);

                case IIfcCircle circle:
                    return convCircle(circle);

                case IIfcEllipse ellipse:
                    return convEllipse(ellipse);

                case IIfcLine line:
                    return convLine(line);

                case IIfcOffsetCurve2D offsetCurve2D:
                    return convOffsetCurve2D(offsetCurve2D);
            }
            
            // Any curve type not listed here is unsupported and yields null.
            return null;
        }

        /// <summary>
        /// Создание замкнутого контура по разным сегментам
        /// Поочерёдно добавляем сегменты
        /// Проходимся по ним в цикле
        /// На первой итерации 1 сегмент добавляем в контур
        /// Cоединем его со 2
        /// Если 2 не получается соединить, то инвертируем и соединяем
        /// Если инвертированный не получился, проверим тот самый 1 сегмент на инверсию
        /// Если опять неудача, возвращаем null
        /// На последней итерации последний сегмент соединяем с 1
        /// Получившийся контур проверим на наличие самопересечения
        /// Если есть, то фиксим его.
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="eps"></param>
        /// <returns></returns>
        private static Net.MbContour MakeClosedContour(IReadOnlyList<Net.MbCurve> segments, double eps)
        {
            // An empty segment list gives no contour.
            if (!segments.Any())
            {
                return null;
            }

            var contour = new Net.MbContour();
            // The first segment is taken as-is and fixes the starting direction, which may be
            // reversed later if the second segment only fits the other way.
            contour.AddSegment(segments.First());

            for (int i = 1; i < segments.Count; i++)
            {
                var segment = segments[i];
                var isLastSegment = i == segments.Count - 1;
                // isLastSegment tells AddSegment to also bridge the gap from this segment back to
                // the contour's start, closing the loop.
                var isAdded = AddSegment(contour, segment, isLastSegment, eps);

                if (!isAdded)
                {
                    // The reversed copy is tried when the original orientation does not meet the
                    // contour's end.
                    var invertedSegment = segment.InverseDuplicate();
                    isAdded = AddSegment(contour, invertedSegment, isLastSegment, eps);

                    if (isAdded)
                    {
                        continue;
                    }

                    // Reversing the contour is only attempted while it holds just the first
                    // segment, because only then does reversing it not disturb segments already
                    // joined.
                    if (i == 1)
                    {
                        contour.Inverse(null);

                        if (AddSegment(contour, segment, isLastSegment, eps) ||
                            AddSegment(contour, invertedSegment, isLastSegment, eps))
                        {
                            continue;
                        }
                    }

                    // A segment that fits in neither orientation makes the whole contour null
                    // rather than leaving a gap.
                    return null;
                }
            }
            // A self-intersecting result is passed to the helper to be repaired and then converted
            // back to a contour.
            if (contour.IsSelfIntersect(1E-05, true))
            {
                return IfcHelpers.FixSelfIntersectedCurve(contour.AsMbCurve()).AsMbContour();
            }


            return contour;
        }

        /// <summary>
        /// Appends segment to contour if its start meets the contour's end, returning false without
        /// changes when the gap is eps or more.
        /// </summary>
        private static bool AddSegment(Net.MbContour contour, Net.MbCurve segment, bool isLastSegment, double eps)
        {
            // Ends that already coincide within the fixed 1e-6 tolerance are appended with no
            // geometry change.
            if (IsConnected(contour, segment))
            {
                contour.AddSegment(segment);
                return true;
            }

            if (!CanConnect(contour, segment, eps))
            {
                return false;
            }

            // For gaps under eps, end points are moved so that the contour's end and the segment's
            // start meet before appending.
            Connect(contour.GetMbCurve(), segment);
            if (isLastSegment)
            {
                // For the last segment, the roles are swapped so that the contour's start is moved
                // onto the segment's end, closing the loop.
                Connect(segment, contour.GetMbCurve());
            }

            contour.AddSegment(segment);

            return true;
        }

        /// <summary>
        /// Checks the contour's end point against the segment's start point with the fixed 1e-6
        /// tolerance, independent of eps.
        /// </summary>
        private static bool IsConnected(Net.MbContour contour, Net.MbCurve segment)
        {
            var pt1 = new Net.MbCartPoint();
            contour.GetMbCurve().GetEndPoint(pt1);

            var pt2 = new Net.MbCartPoint();
            segment.GetStartPoint(pt2);

            return pt1.IsSame(pt2, 1e-06);
        }

        /// <summary>
        /// Uses a strict distance test, so a gap exactly equal to eps cannot be bridged.
        /// </summary>
        private static bool CanConnect(Net.MbContour contour, Net.MbCurve segment, double eps)
        {
            var pt1 = new Net.MbCartPoint();
            contour.GetMbCurve().GetEndPoint(pt1);

            var pt2 = new Net.MbCartPoint();
            segment.GetStartPoint(pt2);

            return pt1.DistanceToPoint(pt2) < eps;
        }

        /// <summary>
        /// Moves next's start onto prev's end. If next's start still differs afterwards, prev's end
        /// is moved to wherever next now starts, so the two ends meet either way.
        /// </summary>
        private static void Connect(Net.MbCurve prev, Net.MbCurve next)
        {
            var pt1 = new Net.MbCartPoint();
            prev.GetEndPoint(pt1);

            var pt2 = new Net.MbCartPoint();
            next.GetStartPoint(pt2);

            Net.action_curve_c.ChangeFirstPoint(next, pt1);

            // The start point is read again because ChangeFirstPoint may not place it exactly at
            // pt1.
            next.GetStartPoint(pt2);
            if (!pt2.Equal(pt1))
            {
                Net.action_curve_c.ChangeLastPoint(prev, pt2);
            }
        }
    }
}
