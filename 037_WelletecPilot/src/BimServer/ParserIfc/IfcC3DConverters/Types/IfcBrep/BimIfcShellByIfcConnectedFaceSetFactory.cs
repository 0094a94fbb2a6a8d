/*
 * Builds BimIfcShellData from an IFC connected face set. CreateBimShellData first grows a bounding
 * cube over the points of every bound. Then, for each face, FillSurface resolves its surface and
 * FillEdges builds the edges of its bounds. Vertices, edges and surfaces found along the way are
 * shared across faces through the instance dictionaries. FillSurface has to run before FillEdges,
 * because the edge code checks points against the face's surface. The dictionaries are never
 * cleared, so faces, edges and vertices from every call on one instance build up in the returned
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using Net;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep;

internal class BimIfcShellByIfcConnectedFaceSetFactory
{
    /// <summary>
    /// Type code passed to Downcast when a poly-loop face's base surface is turned into an MbPlane
    /// in FillEdges.
    /// </summary>
    private const CstTypes PlaneCstType = (CstTypes)691;

    private readonly log4net.ILog _logger;
    /// <summary>
    /// Error codes are appended here and never removed. The surface converter receives the same
    /// collection, so the caller sees the failures and inaccuracies from all stages.
    /// </summary>
    private readonly ICollection<Enum> _creationErrorDetails;
    /// <summary>
    /// Distance tolerance for the vertex, plane and surface checks. It is also the threshold below
    /// which deviations count as zero in the contour-fitting sums.
    /// </summary>
    private readonly double _precision;
    /// <summary>
    /// Vertex positions. Poly-loop points are keyed by the point labels inside the edge key, and
    /// edge-loop vertices by their IfcVertex labels.
    /// </summary>
    private readonly Dictionary<int, MbCartPoint3D> _vertices = new();
    /// <summary>
    /// Edges shared between faces. A key seen again attaches the current face to the edge that
    /// already exists instead of creating a new one.
    /// </summary>
    private readonly Dictionary<IUnorientedEdgeId, BimIfcEdge> _advancedEdgeMap = new();
    private readonly List<BimIfcFace> _faces = new();
    /// <summary>
    /// Converted surfaces by IFC surface label. Advanced faces that reference the same surface
    /// receive the same SurfaceData instance.
    /// </summary>
    private readonly Dictionary<int, SurfaceData> _surfaceCache = new();

    public BimIfcShellByIfcConnectedFaceSetFactory(log4net.ILog logger, ICollection<Enum> creationErrorDetails, double precision)
    {
        _logger = logger;
        _creationErrorDetails = creationErrorDetails;
        _precision = precision;
    }

    /// <summary>
    /// Returns null as soon as any bound fails to build its edges. Faces and edges added before
    /// that point stay in the instance fields.
    /// </summary>
    public BimIfcShellData? CreateBimShellData(Xbim.Ifc4.Interfaces.IIfcConnectedFaceSet ifcConnectedFaceSet, bool isPolygonal)
    {
        // This first pass covers every bound before any face is built, so the cube spans the whole
        // shell.
        var shellApproximateCube = new MbCube();
        foreach (var ifcFace in ifcConnectedFaceSet.CfsFaces)
        {
            foreach (var ifcFaceBound in ifcFace.Bounds)
            {
                FillShellBbox(ifcFaceBound, shellApproximateCube);
            }
        }

        var geometryIsAccurate = true;
        // Surface labels whose surface of revolution has already been compared. A shared surface
        // is therefore judged once, using the contours of the first face that reaches it.
        var checkingForFacesWithPlaneSurfaces = new HashSet<int>();
        foreach (var ifcFace in ifcConnectedFaceSet.CfsFaces)
        {
            var bimFace = new BimIfcFace(ifcFace.EntityLabel);
            if (ifcFace is Xbim.Ifc4.Interfaces.IIfcFaceSurface ifcFaceSurface)
            {
                bimFace.SameSense = ifcFaceSurface.SameSense;
            }

            _faces.Add(bimFace);
            FillSurface(ifcFace, bimFace);

            foreach (var ifcFaceBound in ifcFace.Bounds)
            {
                var bimBound = new BimIfcBound
                {
                    IsOuter = ifcFace.Bounds.Count == 1 || ifcFaceBound is Xbim.Ifc4.Interfaces.IIfcFaceOuterBound,
                    BoundId = ifcFaceBound.EntityLabel
                };

                // FillEdges may clear geometryIsAccurate without failing. Only a false return
                // aborts the whole shell.
                if (!FillEdges(ifcFaceBound, bimBound, bimFace, ref geometryIsAccurate))
                {
                    _logger.Error("Failed to create edge curves");
                    _creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToCreateEdgeOfBrepFaceError);
                    return null;
                }

                bimFace.Bounds.Add(bimBound);
            }

            // Faces without a surface id, and surfaces already decided for an earlier face, skip
            // the comparison below.
            if (bimFace.SurfaceId == -1 || checkingForFacesWithPlaneSurfaces.Contains(bimFace.SurfaceId))
            {
                continue;
            }

            // The surface of revolution is converted a second way, and whichever conversion lies
            // closer to the face's edge curves is kept. For example, a base deviation of 0.3
            // against a conical deviation of 0.1 swaps in the conical surface.
            if (ifcFace is Xbim.Ifc4.Interfaces.IIfcAdvancedFace { FaceSurface: Xbim.Ifc4.Interfaces.IIfcSurfaceOfRevolution surfaceOfRevolution })
            {
                var baseFaceSurface = bimFace.SurfaceData.BaseSurface;
                // If a conversion is missing, its deviation is MaxValue, so any existing
                // alternative with a finite sum wins.
                var baseDeviation = baseFaceSurface is not null ? GetContoursAlignmentWithFaceSurfaceDeviation(bimFace, baseFaceSurface) : double.MaxValue;
                var conicalFaceSurface = Bim.ParserIfc.IfcC3DConverters.Types.IfcSurfaceConverter.convSurfaceOfRevolution(surfaceOfRevolution, false);
                var conicalDeviation = conicalFaceSurface is not null ? GetContoursAlignmentWithFaceSurfaceDeviation(bimFace, conicalFaceSurface) : double.MaxValue;
                // Equal totals happen, for example, when neither surface exists (both MaxValue) or
                // both fit exactly (both 0). When both surfaces exist, the tie is then broken by how
                // far the contour points project outside each surface's parameter range.
                if (conicalDeviation == baseDeviation && baseFaceSurface is not null && conicalFaceSurface is not null)
                {
                    baseDeviation = GetContoursBeyondFaceSurfaceParametricBoundsExtension(bimFace, baseFaceSurface);
                    conicalDeviation = GetContoursBeyondFaceSurfaceParametricBoundsExtension(bimFace, conicalFaceSurface);
                }

                if (conicalDeviation < baseDeviation)
                {
                    bimFace.SurfaceData = new SurfaceData(conicalFaceSurface);
                    // Replacing the cache entry makes later faces that share this surface label
                    // pick up the chosen surface in FillSurface. Faces already built keep the one
                    // they had.
                    _surfaceCache[bimFace.SurfaceId] = bimFace.SurfaceData;
                }

                checkingForFacesWithPlaneSurfaces.Add(bimFace.SurfaceId);
            }
        }

        // The shell is flagged as closed only when the IFC entity is an IfcClosedShell.
        return new BimIfcShellData(ifcConnectedFaceSet.EntityLabel,
            shellApproximateCube,
            _faces,
            _vertices,
            _advancedEdgeMap,
            ifcConnectedFaceSet is Xbim.Ifc4.Interfaces.IIfcClosedShell,
            _precision,
            geometryIsAccurate,
            isPolygonal);
    }

    /// <summary>
    /// Grows the cube with poly-loop points, or with the start and end vertices of each edge in an
    /// edge loop. Curve bulges between vertices are not included, which makes the box approximate.
    /// Vertex loops only log a warning.
    /// </summary>
    private void FillShellBbox(Xbim.Ifc4.Interfaces.IIfcFaceBound faceBound, MbCube shellApproximateCube)
    {
        if (faceBound.Bound is Xbim.Ifc4.Interfaces.IIfcPolyLoop ifcSimpleFacePolyLoop)
        {
            foreach (var ifcVertexPoint in ifcSimpleFacePolyLoop.Polygon)
            {
                var v = Bim.ParserIfc.IfcC3DConverters.Types.IfcGeometryPrimitivesConverter.convPoint3D(ifcVertexPoint);
                shellApproximateCube.Expand(v);
            }
        }
        else if (faceBound.Bound is Xbim.Ifc4.Interfaces.IIfcVertexLoop)
        {
            _logger.Warn("IfcVertexLoop is not supported");
        }
        else if (faceBound.Bound is Xbim.Ifc4.Interfaces.IIfcEdgeLoop ifcSimpleFaceEdgeLoop)
        {
            foreach (var orientedEdge in ifcSimpleFaceEdgeLoop.EdgeList)
            {
                var ifcUnorientedEdge = orientedEdge.EdgeElement;

                var v = IfcVertexConverter.ConvertVertex(ifcUnorientedEdge.EdgeStart);
                shellApproximateCube.Expand(v);
                var v2 = IfcVertexConverter.ConvertVertex(ifcUnorientedEdge.EdgeEnd);
                shellApproximateCube.Expand(v2);
            }
        }
    }

    /// <summary>
    /// Advanced faces get their surface from the cache or from a fresh conversion. Plain faces made
    /// only of poly loops get a plane fitted to their outer bound. Any other face is left without
    /// surface data.
    /// </summary>
    private void FillSurface(Xbim.Ifc4.Interfaces.IIfcFace face, BimIfcFace bimFace)
    {
        if (face is Xbim.Ifc4.Interfaces.IIfcAdvancedFace ifcAdvancedFace)
        {
            bimFace.SurfaceId = ifcAdvancedFace.FaceSurface.EntityLabel;
            if (!_surfaceCache.TryGetValue(bimFace.SurfaceId, out var surfaceData))
            {
                surfaceData = new SurfaceData(Bim.ParserIfc.IfcC3DConverters.Types.IfcSurfaceConverter.convSurface(ifcAdvancedFace.FaceSurface, _creationErrorDetails));
                _surfaceCache[bimFace.SurfaceId] = surfaceData;
            }

            bimFace.SurfaceData = surfaceData;
        }
        else if (face is Xbim.Ifc4.Interfaces.IIfcFace ifcFace)
        {
            if (ifcFace.Bounds.All(b => b.Bound is Xbim.Ifc4.Interfaces.IIfcPolyLoop))
            {
                // With several bounds and no IfcFaceOuterBound among them, no plane is taken.
                var outerBound = ifcFace.Bounds.Count == 1 ? ifcFace.Bounds.First() : ifcFace.Bounds.OfType<Xbim.Ifc4.Interfaces.IIfcFaceOuterBound>().FirstOrDefault();
                if (outerBound is not null && TryGetFacePlane(outerBound, out var plane))
                {
                    // The plane is keyed by the outer bound's label, so planar faces never share a
                    // cache entry.
                    bimFace.SurfaceId = outerBound.EntityLabel;
                    bimFace.SurfaceData = new SurfaceData(plane.AsMbSurface());
                }
            }
        }
    }

    /// <summary>
    /// Reverses the polygon when Orientation is false, so the fitted plane follows the bound's
    /// orientation. A null Orientation keeps the stored order.
    /// </summary>
    private bool TryGetFacePlane(Xbim.Ifc4.Interfaces.IIfcFaceBound faceOuterBound, out MbPlane plane)
    {
        var polyLoop = (Xbim.Ifc4.Interfaces.IIfcPolyLoop)faceOuterBound.Bound;
        var points = faceOuterBound.Orientation == false ? polyLoop.Polygon.Reverse() : polyLoop.Polygon;
        return C3DHelpers.TryGetPolygonPlane(points.Select(p => new MbCartPoint3D(p.X, p.Y, p.Z)).ToArray(), out plane);
    }

    /// <summary>
    /// Returns false for vertex loops, for poly loops with fewer than three points, and for edge
    /// curves that fail to convert. Each edge is added to bimBound together with its orientation
    /// relative to the loop.
    /// </summary>
    private bool FillEdges(Xbim.Ifc4.Interfaces.IIfcFaceBound faceBound, BimIfcBound bimBound, BimIfcFace face, ref bool geometryIsAccurate)
    {
        if (faceBound.Bound is Xbim.Ifc4.Interfaces.IIfcPolyLoop ifcSimpleFacePolyLoop)
        {
            if (ifcSimpleFacePolyLoop.Polygon.Count < 3)
            {
                return false;
            }

            // Only an Orientation of true keeps the stored order. False or null reverses it.
            var points = faceBound.Orientation == true ? ifcSimpleFacePolyLoop.Polygon.ToList() : ifcSimpleFacePolyLoop.Polygon.Reverse().ToList();
            // Closes the loop so that every side becomes a segment. Points A, B, C become A, B, C,
            // A, which yields edges AB, BC and CA.
            if (points.First().EntityLabel != points.Last().EntityLabel)
                points.Add(points.First());
            var prev = points.First();
            var prevPt = Bim.ParserIfc.IfcC3DConverters.Types.IfcGeometryPrimitivesConverter.convPoint3D(prev);
            foreach (var point in points.Skip(1))
            {
                var pt = Bim.ParserIfc.IfcC3DConverters.Types.IfcGeometryPrimitivesConverter.convPoint3D(point);
                var edgeKey = new TwoPointsUnorientedEdgeId(prev.EntityLabel, point.EntityLabel, TwoPointsUnorientedEdgeOwnerType.IfcPolyLoop);
                var forwardOrientation = true;
                // The first face to create a segment is attached forward. A later face that
                // reaches the same key goes through the else branch.
                if (!_advancedEdgeMap.TryGetValue(edgeKey, out var edge))
                {
                    var pointArray = C3DHelpers.GetPointArray3D(2);
                    pointArray.push_back(prevPt);
                    pointArray.push_back(pt);
                    var curve = new MbPolyline3D(pointArray, false).AsMbCurve3D();
                    _vertices.TryAdd(edgeKey.FirstPtKey, prevPt);
                    _vertices.TryAdd(edgeKey.SecondPtKey, pt);
                    edge = new BimIfcEdge(edgeKey, curve, edgeKey.FirstPtKey, edgeKey.SecondPtKey);
                    edge.AttachFaceWithForwardOrientation(face);
                    _advancedEdgeMap.Add(edgeKey, edge);
                }
                else
                {
                    var mapEdgeKey = (TwoPointsUnorientedEdgeId)edge.EdgeDataId;
                    if (mapEdgeKey.FirstPtKey == edgeKey.FirstPtKey && mapEdgeKey.SecondPtKey == edgeKey.SecondPtKey)
                    {
                        edge.AttachFaceWithForwardOrientation(face);
                    }
                    else if (mapEdgeKey.FirstPtKey == edgeKey.SecondPtKey && mapEdgeKey.FirstPtKey == edgeKey.SecondPtKey)
                    {
                        forwardOrientation = false;
                        edge.AttachFaceWithBackwardOrientation(face);
                    }
                    else
                    {
                        throw new InvalidOperationException("incorrect points");
                    }
                }

                bimBound.OrientedEdges.Add((edge, forwardOrientation));
                prev = point;
                prevPt = pt;
            }

            // Poly-loop points are checked against the face's plane. A failure only marks the
            // geometry inaccurate and records an error code. It does not abort.
            if (face.SurfaceData is not null && face.SurfaceData.BaseSurface is not null)
            {
                var plane = MbPlane.CreateByNative(face.SurfaceData.BaseSurface.Downcast(PlaneCstType), face.SurfaceData.BaseSurface, false);
                if (!CheckAllPointsAreOnThePlane(ifcSimpleFacePolyLoop, plane))
                {
                    _logger.Warn($"Some points of IfcPolyLoop #{ifcSimpleFacePolyLoop.EntityLabel} are not on the plane");
                    _creationErrorDetails.Add(PilotSpecialErrorCodes.PolyLoopIsNotPlanarGeometrySourceError);
                    geometryIsAccurate = false;
                }
            }
        }
        else if (faceBound.Bound is Xbim.Ifc4.Interfaces.IIfcVertexLoop)
        {
            _logger.Warn("IfcVertexLoop is not supported");
            return false;
        }
        else if (faceBound.Bound is Xbim.Ifc4.Interfaces.IIfcEdgeLoop ifcSimpleFaceEdgeLoop)
        {
            foreach (var orientedEdge in ifcSimpleFaceEdgeLoop.EdgeList)
            {
                var ifcUnorientedEdge = orientedEdge.EdgeElement;
                // Edge-loop edges are keyed by the IfcEdge label. An edge referenced by two faces
                // is converted once, and each face attaches with its own orientation.
                var edgeKey = new SingleLabelUnorientedEdgeId(ifcUnorientedEdge.EntityLabel);
                if (!_advancedEdgeMap.TryGetValue(edgeKey, out var edge))
                {
                    var edgeArrayCurve = IfcEdgeConverter.ConvertEdge(ifcUnorientedEdge);

                    if(edgeArrayCurve == null)
                    {
                        _logger.Error($"Can't create edge for {orientedEdge.EntityLabel}");
                        return false;
                    }

                    if (!_vertices.ContainsKey(ifcUnorientedEdge.EdgeStart.EntityLabel))
                    {
                        _vertices.Add(ifcUnorientedEdge.EdgeStart.EntityLabel, IfcVertexConverter.ConvertVertex(ifcUnorientedEdge.EdgeStart));
                    }

                    if (!_vertices.ContainsKey(ifcUnorientedEdge.EdgeEnd.EntityLabel))
                    {
                        _vertices.Add(ifcUnorientedEdge.EdgeEnd.EntityLabel, IfcVertexConverter.ConvertVertex(ifcUnorientedEdge.EdgeEnd));
                    }

                    edge = new BimIfcEdge(edgeKey, edgeArrayCurve, ifcUnorientedEdge.EdgeStart.EntityLabel, ifcUnorientedEdge.EdgeEnd.EntityLabel);
                    _advancedEdgeMap.Add(edgeKey, edge);
                }

                if (orientedEdge.Orientation == true)
                {
                    edge.AttachFaceWithForwardOrientation(face);
                }
                else
                {
                    edge.AttachFaceWithBackwardOrientation(face);
                }

                bimBound.OrientedEdges.Add((edge, (bool)orientedEdge.Orientation!));

                // Every use of the edge is checked, including reuse from the map, against the
                // current face's surface, if there is one.
                if (!CheckGeometryAccuracy(ifcUnorientedEdge, edge.Curve, face.SurfaceData?.BaseSurface))
                {
                    geometryIsAccurate = false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Sums the per-curve deviation over every edge of every bound of the face. A lower total means
    /// the surface fits the contours better.
    /// </summary>
    private double GetContoursAlignmentWithFaceSurfaceDeviation(BimIfcFace bimFace, MbSurface surface)
    {
        double result = 0;
        foreach (var orientedEdge in bimFace.Bounds.SelectMany(b => b.OrientedEdges))
        {
            result += GetContourSegmentAlignmentWithFaceSurfaceDeviation(orientedEdge.Edge.Curve, surface);
        }

        return result;
    }

    /// <summary>
    /// Samples points along the curve at even parameter steps and projects each onto the surface,
    /// starting from the surface's mid parameters. Distances above _precision are summed. For
    /// example, with a precision of 0.001, distances of 0.0005 and 0.02 give 0.02. Points that fail
    /// to project add nothing.
    /// </summary>
    private double GetContourSegmentAlignmentWithFaceSurfaceDeviation(MbCurve3D contourSegment, MbSurface surface)
    {
        var result = 0d;
        var pointsOnContour = new StdVectorMbCartPoint3D();
        contourSegment.GetPointsByEvenParamDelta(5, pointsOnContour);
        var sqrZeroDistanceResolution = _precision;
        for (ulong i = 0; i < pointsOnContour.elem_count; ++i)
        {
            var point = pointsOnContour.get_elem(i);
            var u = surface.GetUMid();
            var v = surface.GetVMid();
            if (surface.NearPointProjection(point, ref u, ref v, true, null))
            {
                var surfacePoint = new MbCartPoint3D();
                // ReSharper disable once RedundantNameQualifier
                surface._PointOn(new Net.MbCartPoint(u, v), surfacePoint);
                var dist = surfacePoint.DistanceToPoint(point);
                if (dist > sqrZeroDistanceResolution)
                {
                    result += dist;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Tie-breaker total: sums, over all edges of the face, how far the projected parameters fall
    /// outside the surface's parameter range.
    /// </summary>
    private double GetContoursBeyondFaceSurfaceParametricBoundsExtension(BimIfcFace bimFace, MbSurface surface)
    {
        double result = 0;
        foreach (var orientedEdge in bimFace.Bounds.SelectMany(b => b.OrientedEdges))
        {
            result += GetContourBeyondFaceSurfaceParametricBoundsExtension(orientedEdge.Edge.Curve, surface);
        }

        return result;
    }

    /// <summary>
    /// Parameters in a periodic direction are never out of range, so only non-periodic directions
    /// are measured. For example, with uMax = 1 and a projected u of 1.3, 0.3 is added.
    /// </summary>
    private double GetContourBeyondFaceSurfaceParametricBoundsExtension(MbCurve3D contourSegment, MbSurface surface)
    {
        var result = 0d;
        var pointsOnContour = new StdVectorMbCartPoint3D();
        contourSegment.GetPointsByEvenParamDelta(5, pointsOnContour);

        var periodicity = surface.Periodicity();
        // Periodicity 1 marks u, 2 marks v, and 3 marks both.
        var uPeriodicity = periodicity is 1 or 3;
        var vPeriodicity = periodicity is 2 or 3;
        if (uPeriodicity && vPeriodicity)
        {
            return result;
        }

        var uMin = surface.GetUMin();
        var vMin = surface.GetVMin();
        var uMax = surface.GetUMax();
        var vMax = surface.GetVMax();
        var sqrZeroDistanceResolution = _precision;
        for (ulong i = 0; i < pointsOnContour.elem_count; ++i)
        {
            var point = pointsOnContour.get_elem(i);
            var u = surface.GetUMid();
            var v = surface.GetVMid();
            if (surface.NearPointProjection(point, ref u, ref v, true, null))
            {
                // For each direction, only one side can be exceeded per point, so at most one of
                // the two overshoots is added.
                if (!uPeriodicity)
                {
                    var downDeviation = u - uMax;
                    var upDeviation = uMin - u;
                    if (downDeviation > sqrZeroDistanceResolution)
                    {
                        result += downDeviation;
                    }
                    else if (upDeviation > sqrZeroDistanceResolution)
                    {
                        result += upDeviation;
                    }
                }

                if (!vPeriodicity)
                {
                    var downDeviation = v - vMax;
                    var upDeviation = vMin - v;
                    if (downDeviation > sqrZeroDistanceResolution)
                    {
                        result += downDeviation;
                    }
                    else if (upDeviation > sqrZeroDistanceResolution)
                    {
                        result += upDeviation;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Checks that both IFC vertices lie within _precision of the edge curve, and then, if a
    /// surface exists, on the face surface. It records the first failing check's error code and
    /// returns false.
    /// </summary>
    private bool CheckGeometryAccuracy(Xbim.Ifc4.Interfaces.IIfcEdge ifcUnorientedEdge, MbCurve3D edgeCurve, MbSurface? faceSurface)
    {
        var startCartPoint = IfcVertexConverter.ConvertVertex(ifcUnorientedEdge.EdgeStart);
        var endCartPoint = IfcVertexConverter.ConvertVertex(ifcUnorientedEdge.EdgeEnd);
        if (edgeCurve.DistanceToPoint(startCartPoint) > _precision ||
            edgeCurve.DistanceToPoint(endCartPoint) > _precision)
        {
            _logger.Warn("Edge curve is too far from vertex");
            _creationErrorDetails.Add(PilotSpecialErrorCodes.VertexIsTooFarFromEdgeCurveGeometrySourceError);
            return false;
        }

        if (faceSurface == null)
        {
            return true;
        }

        if (faceSurface.PointRelative(startCartPoint, _precision) != MbeItemLocation.iLocOnObject ||
            faceSurface.PointRelative(endCartPoint, _precision) != MbeItemLocation.iLocOnObject)
        {
            _logger.Warn("Face surface is too far from vertex");
            _creationErrorDetails.Add(PilotSpecialErrorCodes.VertexIsTooFarFromFaceSurfaceGeometrySourceError);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The stored polygon order is used as is. Reversal does not matter when testing whether points
    /// lie on the plane.
    /// </summary>
    private bool CheckAllPointsAreOnThePlane(Xbim.Ifc4.Interfaces.IIfcPolyLoop polyLoop, MbPlane plane) =>
        C3DHelpers.CheckAllPointsAreOnPlane(plane, polyLoop.Polygon.Select(p => new MbCartPoint3D(p.X, p.Y, p.Z)).ToArray(), _precision);
}
