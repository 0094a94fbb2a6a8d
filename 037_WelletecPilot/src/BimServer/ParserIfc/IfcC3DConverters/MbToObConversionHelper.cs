/*
 * Translates kernel surfaces and 3D curves into a flat container of exchange objects that refer to
 * each other by integer id. The two public entry points dispatch on the runtime space type and
 * build each object's parts through private helpers. The parts are registered in the container
 * first, and the parent is registered after them. The helpers that register objects share one
 * counter passed by ref. Each registered object takes the current value and advances it, so a
 * parent always gets a larger id than the children it references. Unsupported types or failed
 * sub-conversions come back as -1 from the entry points, or as null from the helpers.
 */
using Welletec.Pilot.BimServer.ParserCore;

using Net;

using System;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters
{
    internal static class MbToObConversionHelper
    {
        /// <summary>
        /// Returns the container id of the converted surface. It returns -1 when the surface is not
        /// a plane, revolution, cylinder, spline or extrusion, or when the generating curve of a
        /// revolution or extrusion cannot be converted. On success nextId has advanced by one for
        /// the surface plus one for every part registered before it.
        /// </summary>
        public static Int32 TryGetObSurface(MbSurface mbSurf, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            MbeSpaceType type = mbSurf.GetMbSpaceItem().IsA();

            switch (type)
            {
                case MbeSpaceType.space_plane:
                    {
                        var plane = GetObPlane(mbSurf);

                        // A plane has no sub-objects, so it consumes exactly one id.
                        var planeId = nextId++;
                        obContainer.AddObject(planeId, C3DConvUserObObject.c3DConvUserObPlane, plane.getCPtr());

                        return planeId;
                    }
                case MbeSpaceType.space_revolution:
                    {
                        // The generic surface is downcast to its concrete kernel type so that its
                        // axis and generating curve can be read.
                        var revolSurf = MbRevolutionSurface.CreateByNative(mbSurf.GetMbSpaceItem().Downcast(CstTypes.MbRevolutionSurface), mbSurf);
                        var revol = GetObRevolution(revolSurf, obContainer, ref nextId);
                        // Null means the swept curve could not be converted; nextId is not rolled
                        // back, and anything already registered for that curve stays in the
                        // container.
                        if (null == revol)
                            return -1;

                        var revolId = nextId++;
                        obContainer.AddObject(revolId, C3DConvUserObObject.c3DConvUserObRevolution, revol.getCPtr());

                        return revolId;
                    }
                case MbeSpaceType.space_cylinder:
                    {
                        var cylindSurf = MbCylinderSurface.CreateByNative(mbSurf.GetMbSpaceItem().Downcast(CstTypes.MbCylinderSurface), mbSurf);
                        var cylind = GetObCylinder(cylindSurf);

                        var cylindId = nextId++;
                        obContainer.AddObject(cylindId, C3DConvUserObObject.c3DConvUserObCylinder, cylind.getCPtr());

                        return cylindId;
                    }
                case MbeSpaceType.space_spline:
                    {
                        var spline = MbSplineSurface.CreateByNative(mbSurf.GetMbSpaceItem().Downcast(CstTypes.MbSplineSurface), mbSurf);
                        // No null check is made here: the NURBS helper always returns an object,
                        // after it has already registered its knot, point and weight arrays.
                        var nurbs = GetObNurbsSurface(spline, obContainer, ref nextId);

                        var nurbsId = nextId++;
                        obContainer.AddObject(nurbsId, C3DConvUserObObject.c3DConvUserObNurbssurface, nurbs.getCPtr());

                        return nurbsId;
                    }
                case MbeSpaceType.space_extrusion:
                    {
                        var extruSurf = MbExtrusionSurface.CreateByNative(mbSurf.GetMbSpaceItem().Downcast(CstTypes.MbExtrusionSurface), mbSurf);
                        var extru = GetObExtrusion(extruSurf, obContainer, ref nextId);
                        if (null == extru)
                            return -1;

                        var extruId = nextId++;
                        obContainer.AddObject(extruId, C3DConvUserObObject.c3DConvUserObExtrusion, extru.getCPtr());

                        return extruId;
                    }
                default:
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Returns the container id of a converted 3D curve, or -1 for an unsupported type. It
        /// handles segments, polylines, arcs, NURBS curves and plane contours, and a contour
        /// recurses into this method once per segment.
        /// </summary>
        public static Int32 TryGetObCurve3D(MbCurve3D mbCurve, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            var type = mbCurve.GetMbSpaceItem().IsA();
            // A polyline with exactly one segment is rewritten to the segment type, so the switch
            // exports it as a plain segment built from its two end points.
            if (type == MbeSpaceType.space_polyline)
            {
                var polyline = MbPolyline3D.CreateByNative(mbCurve.GetMbSpaceItem().Downcast(CstTypes.MbPolyline3D), mbCurve);
                if (polyline.GetSegmentsCount() == 1)
                    type = MbeSpaceType.space_line_segment;
            }

            switch (type)
            {
                case MbeSpaceType.space_line_segment:
                    {
                        // The segment helper works on the generic curve, so it serves real
                        // segments and rerouted single-segment polylines alike.
                        var segm = GetObSegment3D(mbCurve);
                        var id = nextId++;
                        obContainer.AddObject(id, C3DConvUserObObject.c3DConvUserObSegment3D, segm.getCPtr());

                        return id;
                    }
                case MbeSpaceType.space_polyline:
                    {
                        var polyline = MbPolyline3D.CreateByNative(mbCurve.GetMbSpaceItem().Downcast(CstTypes.MbPolyline3D), mbCurve);

                        var obPolyline = new C3DConvUserObPolyline3D();
                        // The vertices are registered as their own point array first, and the
                        // polyline stores only that array's id, so one polyline consumes two ids.
                        var pointsId = GetObPrimitive3DArray(polyline.GetMbPolyCurve3D(), obContainer, ref nextId);
                        obPolyline.SetPointsarrayid(pointsId);

                        var polylineId = nextId++;
                        obContainer.AddObject(polylineId, C3DConvUserObObject.c3DConvUserObPolyline3D, obPolyline.getCPtr());

                        return polylineId;
                    }
                case MbeSpaceType.space_arc3d:
                    {
                        var arc = MbArc3D.CreateByNative(mbCurve.GetMbSpaceItem().Downcast(CstTypes.MbArc3D), mbCurve);
                        var obArc = GetObArc(arc);

                        var arcId = nextId++;
                        obContainer.AddObject(arcId, C3DConvUserObObject.c3DConvUserObArc3D, obArc.getCPtr());
                        return arcId;
                    }
                case MbeSpaceType.space_nurbs3d:
                    {
                        var curve = MbNurbs3D.CreateByNative(mbCurve.GetMbSpaceItem().Downcast(CstTypes.MbNurbs3D), mbCurve);
                        var nurbs = GetObNurbs3D(curve, obContainer, ref nextId);

                        var nurbsId = nextId++;
                        obContainer.AddObject(nurbsId, C3DConvUserObObject.c3DConvUserObNurbscurve3D, nurbs.getCPtr());

                        return nurbsId;
                    }
                case MbeSpaceType.space_contour_on_plane:
                    {
                        var projectContour = MbContourOnPlane.CreateByNative(mbCurve.GetMbSpaceItem().Downcast(CstTypes.MbContourOnPlane), mbCurve);
                        // The contour's segments are 2D curves in the plane's local coordinates,
                        // and this plane placement maps them into model space.
                        var projectPlacement = new MbPlacement3D();

                        projectContour.GetPlane().GetMbSurface().GetPlanePlacement(projectPlacement);
                        var contour = projectContour.GetMbContourOnSurface().GetContour();
                        var curveIds = new StdVectorInt();
                        var segCount = contour.GetSegmentsCount();

                        // An empty contour produces no curve.
                        if (segCount == 0)
                            return -1;

                        for (ulong i = 0; i < segCount; i++)
                        {
                            var curve = TransformMbCurveTo3D(contour.GetSegment(i), projectPlacement);
                            // A segment of an untransformable 2D type, or one whose 3D conversion
                            // fails, aborts the whole contour with -1; objects registered for
                            // earlier segments remain in the container.
                            if (curve == null)
                                return -1;

                            var curveId = TryGetObCurve3D(curve, obContainer, ref nextId);
                            if (curveId < 0)
                                return -1;

                            // With one segment the composite wrapper is skipped and that segment's
                            // id is returned; the check sits in the loop because the first
                            // iteration is then also the last.
                            if (segCount == 1)
                                return curveId;

                            curveIds.push_back(curveId);
                        }

                        // For two or more segments, the collected ids go into an id array
                        // registered before the composite that points to it. Example: segments
                        // that received ids 10, 11 and 12 give the id array id 13 and the
                        // composite id 14.
                        var ids = new C3DConvUserObIdArray();
                        ids.SetValues(curveIds);

                        var idsId = nextId++;
                        obContainer.AddObject(idsId, C3DConvUserObObject.c3DConvUserObIdArray, ids.getCPtr());

                        var compCurve = new C3DConvUserObCompositeCurve3D();
                        compCurve.SetSegmentsarrindicis(idsId);

                        var compCurveId = nextId++;
                        obContainer.AddObject(compCurveId, C3DConvUserObObject.c3DConvUserObCompositeCurve3D, compCurve.getCPtr());

                        return compCurveId;
                    }
                default:
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Lifts a 2D contour segment into 3D by building the matching 3D kernel curve from the 2D
        /// curve and the plane placement. Segments, polylines, arcs and NURBS are handled; any
        /// other planar type returns null, which the contour branch treats as a failure.
        /// </summary>
        private static MbCurve3D TransformMbCurveTo3D(MbCurve curve, MbPlacement3D placement)
        {
            var type = curve.GetMbPlaneItem().IsA();
            switch (type)
            {
                case MbePlaneType.vt_segment:
                    {
                        var segment2d = MbLineSegment.CreateByNative(curve.GetMbPlaneItem().Downcast(CstTypes.MbLineSegment), curve);
                        var lineSegment = new MbLineSegment3D(segment2d, placement);

                        return lineSegment.GetMbCurve3D();
                    }
                case MbePlaneType.vt_polyline:
                    {
                        var polyline2d = MbPolyline.CreateByNative(curve.GetMbPlaneItem().Downcast(CstTypes.MbPolyline), curve);
                        var polyline3d = new MbPolyline3D(polyline2d, placement);

                        return polyline3d.GetMbCurve3D();
                    }
                case MbePlaneType.vt_arc3:
                    {
                        var arc2d = MbArc.CreateByNative(curve.GetMbPlaneItem().Downcast(CstTypes.MbArc), curve);
                        var arc3d = new MbArc3D(arc2d, placement);

                        return arc3d.GetMbCurve3D();
                    }
                case MbePlaneType.vt_nurbs:
                    {
                        var nurbs2d = MbNurbs.CreateByNative(curve.GetMbPlaneItem().Downcast(CstTypes.MbNurbs), curve);
                        var nurbsCurve3d = MbNurbs3D.Create(nurbs2d, placement);

                        return nurbsCurve3d.GetMbCurve3D();
                    }
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// The extrusion profile is converted and registered first, and if it fails, null is
        /// returned and no extrusion is built. The direction is copied inline as a vector and is
        /// not registered as its own object.
        /// </summary>
        private static C3DConvUserObExtrusion GetObExtrusion(MbExtrusionSurface extrusionSurf, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            var sweptId = TryGetObCurve3D(extrusionSurf.GetMbSweptSurface().GetCurve(), obContainer, ref nextId);
            if (sweptId < 0)
                return null;

            var obExtrusion = new C3DConvUserObExtrusion();
            obExtrusion.SetCurve(sweptId);
            obExtrusion.SetDirection(GetObPrimitive3D(extrusionSurf.GetDirection()));

            return obExtrusion;
        }

        /// <summary>
        /// Builds a NURBS surface whose knots, control points and weights are separate registered
        /// arrays referenced by id. The closed flags are written as 0 or 1.
        /// </summary>
        private static C3DConvUserObNurbssurface GetObNurbsSurface(MbSplineSurface splineSurf, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            var nurbs = new C3DConvUserObNurbssurface();

            nurbs.SetClosedu(Convert.ToInt32(splineSurf.IsUClosed()));
            nurbs.SetClosedv(Convert.ToInt32(splineSurf.IsVClosed()));
            nurbs.SetDegreeu(Convert.ToInt32(splineSurf.GetUDegree()));
            nurbs.SetDegreev(Convert.ToInt32(splineSurf.GetVDegree()));

            var knotsU = new StdVectorDouble();
            // The boolean argument selects the direction: true reads the U knots and false reads
            // the V knots.
            for (ulong i = 0; i < splineSurf.GetKnotsCount(true); i++)
            {
                knotsU.push_back(splineSurf.GetKnot(true, i));
            }
            var obKnotsU = new C3DConvUserObDoubleArray();
            obKnotsU.SetValues(knotsU);
            var obKnotsUid = nextId;
            nextId++;
            obContainer.AddObject(obKnotsUid, C3DConvUserObObject.c3DConvUserObDoubleArray, obKnotsU.getCPtr());
            nurbs.SetKnotsuid(obKnotsUid);

            var knotsV = new StdVectorDouble();
            for (ulong i = 0; i < splineSurf.GetKnotsCount(false); i++)
            {
                knotsV.push_back(splineSurf.GetKnot(false, i));
            }
            var obKnotsV = new C3DConvUserObDoubleArray();
            obKnotsV.SetValues(knotsV);
            var obKnotsVid = nextId;
            nextId++;
            obContainer.AddObject(obKnotsVid, C3DConvUserObObject.c3DConvUserObDoubleArray, obKnotsV.getCPtr());
            nurbs.SetKnotsvid(obKnotsVid);

            // Control points form a grid of weightLines rows with weightsColumns points each, read
            // from one flat basis point list.
            var weightLines = splineSurf.GetWeightsLines();
            var weightsColumns = splineSurf.GetWeightsColumns();
            var basisPoints = new MbControlData3D();
            splineSurf.GetBasisPoints(basisPoints);
            var cnt = basisPoints.Count();

            StdVectorInt verticis = new StdVectorInt();
            StdVectorInt weights = new StdVectorInt();

            // pointIndex walks the flat list row by row, so row i, column j reads index i *
            // weightsColumns + j; in a 3 by 4 grid, row 1 column 2 is index 6. The basis list is
            // expected to hold rows times columns points.
            ulong pointIndex = 0;
            for (ulong i = 0; i < weightLines; i++)
            {
                var points = new StdVectorC3DConvUserObPrimitive3D();
                var weightsRow = new StdVectorDouble();
                for (ulong j = 0; j < weightsColumns; j++)
                {
                    var pt = new MbCartPoint3D();
                    basisPoints.GetPoint(pointIndex, pt);

                    points.push_back(GetObPrimitive3D(pt));
                    pointIndex++;

                    var weight = splineSurf.GetWeight((long)i, (long)j);
                    weightsRow.push_back(weight);
                }

                // Each row registers its point array and then its weight array, so one row
                // consumes two consecutive ids. Example from id 0 with two rows: U knots 0, V
                // knots 1, row 0 points 2 and weights 3, row 1 points 4 and weights 5, vertex list
                // 6, weight list 7, and the caller then gives the surface id 8.
                var obPoints = new C3DConvUserObPrimitive3Darray();
                obPoints.SetValues(points);

                var obPointsid = nextId;
                nextId++;
                obContainer.AddObject(obPointsid, C3DConvUserObObject.c3DConvUserObPrimitive3Darray, obPoints.getCPtr());
                verticis.push_back(obPointsid);

                var obWeights = new C3DConvUserObDoubleArray();
                obWeights.SetValues(weightsRow);
                var obWeightsId = nextId;
                nextId++;
                obContainer.AddObject(obWeightsId, C3DConvUserObObject.c3DConvUserObDoubleArray, obWeights.getCPtr());
                weights.push_back(obWeightsId);
            }

            // The outer lists are id arrays of the per-row ids, which forms a list of lists, and
            // they are registered only after every row.
            var obVerticis = new C3DConvUserObIdArray();
            obVerticis.SetValues(verticis);
            var obVerticisId = nextId;
            nextId++;
            obContainer.AddObject(obVerticisId, C3DConvUserObObject.c3DConvUserObIdArray, obVerticis.getCPtr());
            nurbs.SetVerticislistlistid(obVerticisId);

            var obWeightsList = new C3DConvUserObIdArray();
            obWeightsList.SetValues(weights);
            var obWeightsId2 = nextId;
            nextId++;
            obContainer.AddObject(obWeightsId2, C3DConvUserObObject.c3DConvUserObIdArray, obWeightsList.getCPtr());
            nurbs.SetWeightslistlistid(obWeightsId2);

            return nurbs;
        }

        /// <summary>
        /// Describes the cylinder by an axis placement and a radius. The axis points at parameters
        /// 0 and 1 give the origin and, once their difference is normalised, the direction. The
        /// height is written as a constant 1 and is not taken from the surface.
        /// </summary>
        private static C3DConvUserObCylinder GetObCylinder(MbCylinderSurface cylinderSurf)
        {
            var origin = new MbCartPoint3D();
            cylinderSurf.GetAxisPoint(0, origin);

            var axis = new MbCartPoint3D();
            cylinderSurf.GetAxisPoint(1, axis);
            var axis_dir = axis.Sub(origin).GetNormalized();

            var placement = new MbPlacement3D(origin, axis_dir, false);

            var obCylinder = new C3DConvUserObCylinder();
            obCylinder.SetLocation(GetObPlacement(placement));
            obCylinder.SetH(1);
            obCylinder.SetR(cylinderSurf.GetRadius());

            return obCylinder;
        }

        /// <summary>
        /// Builds a NURBS curve by registering three arrays in order: knots, then control points,
        /// then weights. The parameter domain is copied inline from the curve's minimum and maximum
        /// parameters.
        /// </summary>
        private static C3DConvUserObNurbscurve3D GetObNurbs3D(MbNurbs3D nurbs, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            var obNurbs = new C3DConvUserObNurbscurve3D();
            obNurbs.SetClosed(System.Convert.ToInt32(nurbs.IsClosed()));
            obNurbs.SetDegree(Convert.ToInt32(nurbs.GetDegree()));

            var knotList = new StdVectorDouble();
            for (ulong i = 0; i < nurbs.GetKnotsCount(); i++)
            {
                knotList.push_back(nurbs.GetKnot(i));
            }
            var obKnots = new C3DConvUserObDoubleArray();
            obKnots.SetValues(knotList);
            var obKnotsId = nextId;
            nextId++;
            obContainer.AddObject(obKnotsId, C3DConvUserObObject.c3DConvUserObDoubleArray, obKnots.getCPtr());
            obNurbs.SetKnotsid(obKnotsId);

            // Control points come from the curve's polyline view through the shared point-array
            // helper.
            var obVerticis = GetObPrimitive3DArray(nurbs.GetMbPolyCurve3D(), obContainer, ref nextId);
            obNurbs.SetVertcisid(obVerticis);

            var weightList = new StdVectorDouble();
            for (ulong i = 0; i < nurbs.GetWeightsCount(); i++)
            {
                weightList.push_back(nurbs.GetWeight(i));
            }
            var obWeights = new C3DConvUserObDoubleArray();
            obWeights.SetValues(weightList);
            var obWeightsId = nextId;
            nextId++;
            obContainer.AddObject(obWeightsId, C3DConvUserObObject.c3DConvUserObDoubleArray, obWeights.getCPtr());
            obNurbs.SetWeightsid(obWeightsId);

            var domain = new C3DConvUserObRange1D();
            domain.SetStart(nurbs.GetTMin());
            domain.SetEnd(nurbs.GetTMax());
            obNurbs.SetDomain(domain);

            return obNurbs;
        }

        /// <summary>
        /// Copies every basis point of the poly curve into one point array, registers it under a
        /// single id and returns that id. A curve with no basis points still registers an empty
        /// array.
        /// </summary>
        private static Int32 GetObPrimitive3DArray(MbPolyCurve3D polyCurve, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            var points = new StdVectorC3DConvUserObPrimitive3D();
            var data = new MbControlData3D();

            polyCurve.GetBasisPoints(data);
            for (ulong i = 0; i < data.Count(); i++)
            {
                var pt = new MbCartPoint3D();
                data.GetPoint(i, pt);
                points.push_back(GetObPrimitive3D(pt));
            }

            var obPoints = new C3DConvUserObPrimitive3Darray();
            obPoints.SetValues(points);

            var pointsId = nextId++;
            obContainer.AddObject(pointsId, C3DConvUserObObject.c3DConvUserObPrimitive3Darray, obPoints.getCPtr());

            return pointsId;
        }

        /// <summary>
        /// The kernel's radius A becomes the major axis and radius B the minor axis, and the trim
        /// parameters become the domain. Nothing is registered here, so the arc uses no id until
        /// its caller adds it.
        /// </summary>
        private static C3DConvUserObArc3D GetObArc(MbArc3D arc)
        {
            var placement = arc.GetPlacement();

            var obArc = new C3DConvUserObArc3D();
            obArc.SetLocation(GetObPlacement(placement));
            obArc.SetMajoraxis(arc.GetRadiusA());
            obArc.SetMinoraxis(arc.GetRadiusB());

            var domain = new C3DConvUserObRange1D();
            domain.SetStart(arc.GetTrim1());
            domain.SetEnd(arc.GetTrim2());
            obArc.SetDomain(domain);

            return obArc;
        }

        /// <summary>
        /// Copies the coordinates into an unregistered exchange value; the vector overload below
        /// does the same for directions.
        /// </summary>
        public static C3DConvUserObPrimitive3D GetObPrimitive3D(MbCartPoint3D pt)
        {
            var obPt = new C3DConvUserObPrimitive3D();
            obPt.SetX(pt.GetX());
            obPt.SetY(pt.GetY());
            obPt.SetZ(pt.GetZ());

            return obPt;
        }

        public static C3DConvUserObPrimitive3D GetObPrimitive3D(MbVector3D vec)
        {
            var obPt = new C3DConvUserObPrimitive3D();
            obPt.SetX(vec.GetX());
            obPt.SetY(vec.GetY());
            obPt.SetZ(vec.GetZ());

            return obPt;
        }

        /// <summary>
        /// A plane is stored only as its placement: the origin and three axes.
        /// </summary>
        private static C3DConvUserObPlane GetObPlane(MbSurface planeSurf)
        {
            var placement = new MbPlacement3D();
            planeSurf.GetPlanePlacement(placement);

            var plane = new C3DConvUserObPlane();
            plane.SetLocation(GetObPlacement(placement));

            return plane;
        }

        /// <summary>
        /// As with an extrusion, the swept curve is registered first, and if it fails, null is
        /// returned. The axis direction is normalised before export, while the origin is copied as
        /// it is.
        /// </summary>
        private static C3DConvUserObRevolution GetObRevolution(MbRevolutionSurface revolutionSurf, C3DConvUserObContainer obContainer, ref Int32 nextId)
        {
            var sweptId = TryGetObCurve3D(revolutionSurf.GetMbSweptSurface().GetCurve(), obContainer, ref nextId);
            if (sweptId < 0)
                return null;

            var axis = revolutionSurf.GetAxis();
            var axisOrigin = axis.GetOrigin();
            var axisDirection = axis.GetAxisZ().GetNormalized();

            var obRevol = new C3DConvUserObRevolution();
            obRevol.SetAxisorigin(GetObPrimitive3D(axisOrigin));
            obRevol.SetAxisdirection(GetObPrimitive3D(axisDirection));
            obRevol.SetCurveid(sweptId);

            return obRevol;
        }

        /// <summary>
        /// Start and end are read as limit points 1 and 2, which works for any curve type,
        /// including single-segment polylines.
        /// </summary>
        private static C3DConvUserObSegment3D GetObSegment3D(MbCurve3D segCurve)
        {
            var startPt = segCurve.GetLimitPoint(1);
            var endPt = segCurve.GetLimitPoint(2);

            var obSeg = new C3DConvUserObSegment3D();
            obSeg.SetStart(GetObPrimitive3D(startPt));
            obSeg.SetEnd(GetObPrimitive3D(endPt));

            return obSeg;
        }

        /// <summary>
        /// The origin and all three axes are copied as the placement returns them, without
        /// normalising.
        /// </summary>
        private static C3DConvUserObLocation3D GetObPlacement(MbPlacement3D placement)
        {
            var obPlacement = new C3DConvUserObLocation3D();

            obPlacement.SetOrigin(GetObPrimitive3D(placement.GetOrigin()));
            obPlacement.SetAxisx(GetObPrimitive3D(placement.GetAxisX()));
            obPlacement.SetAxisy(GetObPrimitive3D(placement.GetAxisY()));
            obPlacement.SetAxisz(GetObPrimitive3D(placement.GetAxisZ()));

            return obPlacement;
        }
    }
}
