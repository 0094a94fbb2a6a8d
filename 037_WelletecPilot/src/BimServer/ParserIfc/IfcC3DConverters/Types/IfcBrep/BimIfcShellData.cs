/*
 * Holds one boundary-representation shell built from IFC faces: a face list, a vertex table keyed
 * by vertex label, and an edge map keyed by unoriented edge id, in which each edge knows its
 * incident faces. The constructor takes the face list as given and points each face's owner back
 * at this shell. GetTransformedCopy rebuilds faces, bounds and edges around scaled and translated
 * curves, surfaces and points. CheckTopology and CheckGeometry report problems as flags and error
 * codes. GetObContainer, GetGrid and GetSeparatedComponentsFaces export or split the current face
 * list, so a SplitFace call changes what these later calls see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimServer.ParserCore;
using log4net;
using Net;
using Xbim.Common.Geometry;
using Xbim.Ifc2x3.GeometricConstraintResource;
using Xbim.IO.Memory;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep;

public class BimIfcShellData
{
    /// <summary>
    /// Vertex positions by label; edges refer to them through Vert0Lbl and Vert1Lbl, and
    /// GetObContainer, GetGrid and TryTriangulateByC3DAlgorithm index this dictionary directly, so
    /// a label missing here throws KeyNotFoundException.
    /// </summary>
    private readonly IReadOnlyDictionary<int, MbCartPoint3D> _vertices;
    /// <summary>
    /// Kept as a mutable list so SplitFace can replace faces in place; outside code only sees it
    /// through the read-only Faces view.
    /// </summary>
    private readonly List<BimIfcFace> _faces;
    /// <summary>
    /// Starts from the constructor argument and is only ever cleared, by CheckGeometry; nothing
    /// sets it back to true, and transformed copies inherit it.
    /// </summary>
    private bool _geometryIsAccurate;

    public BimIfcShellData(
        int ifcLbl,
        MbCube approximateBoundingBox,
        List<BimIfcFace> faces,
        IReadOnlyDictionary<int, MbCartPoint3D> vertices,
        IReadOnlyDictionary<IUnorientedEdgeId, BimIfcEdge> edgeMap,
        bool isClosed,
        double precision,
        bool geometryIsAccurate,
        bool isPolygonalShell)
    {
        IfcLbl = ifcLbl;
        ApproximateBoundingBox = approximateBoundingBox;
        _faces = faces;
        // Faces are changed here, so a face list shared with another shell ends up owned by
        // whichever shell was constructed last.
        foreach (var face in Faces)
        {
            face.OwnerShellData = this;
        }
        _vertices = vertices;
        _geometryIsAccurate = geometryIsAccurate;
        EdgeMap = edgeMap;
        IsClosed = isClosed;
        Precision = precision;
        IsPolygonalShell = isPolygonalShell;
    }

    public int IfcLbl { get; }
    public IReadOnlyList<BimIfcFace> Faces => _faces;
    public IReadOnlyDictionary<IUnorientedEdgeId, BimIfcEdge> EdgeMap { get; }
    public MbCube ApproximateBoundingBox { get; }
    public bool IsClosed { get; }
    public double Precision { get; }
    public bool IsPolygonalShell { get; }

    /// <summary>
    /// Returns a new shell; this one is not modified. With a null displacement the translation
    /// matrix stays identity and only scaling applies. transformBack is filled from transform by
    /// Div and handed back to the caller.
    /// </summary>
    public BimIfcShellData GetTransformedCopy(MbVector3D localizationDisplacement, double scaling, out MbMatrix3D transformBack)
    {
        var transform = new MbMatrix3D();
        transformBack = new MbMatrix3D();

        var translateMatrix = new MbMatrix3D();
        if (localizationDisplacement != null) 
            translateMatrix.SetOffset(new MbCartPoint3D(localizationDisplacement));
        
        var scaleMatrix = new MbMatrix3D();
        scaleMatrix.ScaleAxes(scaling);

        transform.Multiply(scaleMatrix, translateMatrix);
        transform.Div(transformBack);
        
        // Faces that share a SurfaceId share one transformed surface, so each surface is
        // duplicated and transformed once; a face with no surface data keeps transformedSurface
        // null.
        var surfaceIdToTransformedSurfaceMap = new Dictionary<int, MbSurface>();
        var faces = new List<BimIfcFace>();
        var edgeMap = new Dictionary<IUnorientedEdgeId, BimIfcEdge>();
        foreach (var ifcFace in Faces)
        {
            MbSurface transformedSurface = null;
            if (ifcFace.SurfaceData != null && 
                ifcFace.SurfaceData.BaseSurface != null &&
                !surfaceIdToTransformedSurfaceMap.TryGetValue(ifcFace.SurfaceId, out transformedSurface))
            {
                var transformed = ifcFace.SurfaceData.BaseSurface.GetMbSpaceItem().Duplicate(null);
                transformed.Transform(transform, null);
                
                transformedSurface = MbSurface.CreateByNative(transformed.Downcast(CstTypes.MbSurface), transformed, false);
                surfaceIdToTransformedSurfaceMap.Add(ifcFace.SurfaceId, transformedSurface);
            }

            // The copy keeps the face id, sense and surface id, and wraps the original SurfaceData
            // around the transformed surface.
            var transformedFace = new BimIfcFace(ifcFace.FaceId)
            {
                SameSense = ifcFace.SameSense,
                SurfaceData = new SurfaceData(transformedSurface, ifcFace.SurfaceData),
                SurfaceId = ifcFace.SurfaceId
            };
            foreach (var ifcBound in ifcFace.Bounds)
            {
                var transformedBound = new BimIfcBound
                {
                    IsOuter = ifcBound.IsOuter,
                    BoundId = ifcBound.BoundId,
                    FaceId = ifcBound.FaceId
                };
                foreach (var tuple in ifcBound.OrientedEdges)
                {
                    var originalEdge = tuple.Item1;
                    // Edges are cached by EdgeDataId, so an edge used by two faces becomes a
                    // single transformed edge attached to both; this keeps the incident-face lists
                    // that the topology checks and GetSeparatedComponentsFaces rely on.
                    if (!edgeMap.TryGetValue(originalEdge.EdgeDataId, out var transformedEdge))
                    {
                        var transformed = originalEdge.Curve.GetMbSpaceItem().Duplicate(null);
                        transformed.Transform(transform, null);
                        
                        var curve = MbCurve3D.CreateByNative(transformed.Downcast(CstTypes.MbCurve3D),
                            transformed, false);
                        
                        transformedEdge = new BimIfcEdge(originalEdge.EdgeDataId, curve, originalEdge.Vert0Lbl, originalEdge.Vert1Lbl);
                        edgeMap.Add(originalEdge.EdgeDataId, transformedEdge);
                    }

                    // Item2 is the edge's orientation within the bound; true attaches the face as
                    // forward, false as backward.
                    if (tuple.Item2) 
                        transformedEdge.AttachFaceWithForwardOrientation(transformedFace);
                    else
                        transformedEdge.AttachFaceWithBackwardOrientation(transformedFace);
                    transformedBound.OrientedEdges.Add((transformedEdge, tuple.Item2));
                }
                transformedFace.Bounds.Add(transformedBound);
            }
            faces.Add(transformedFace);
        }

        // Precision is a length, so it scales with the geometry and is unaffected by translation:
        // 1e-6 at scaling 1000 becomes 1e-3.
        var approximationPrecision = this.Precision * scaling;
        // Each point is copied before it is transformed, so the original vertex table stays
        // unchanged.
        var transformedVertices = _vertices.ToDictionary(pair => pair.Key, pair =>
        {
            var transformedPoint = new MbCartPoint3D(pair.Value);
            transformedPoint.Transform(transform);
            return transformedPoint;
        });
        
        // The copy is created without an approximate bounding box.
        return new BimIfcShellData(IfcLbl, null, faces, transformedVertices, edgeMap, IsClosed, approximationPrecision, _geometryIsAccurate, IsPolygonalShell);
    }

    /// <summary>
    /// Issues are combined as flags; the Euler characteristic check runs only for closed shells,
    /// and only when the basic checks found nothing.
    /// </summary>
    public ShellTopologyIssues CheckTopology()
    {
        var outTopologyIssues = ShellTopologyIssues.None; 
            
        BasicTopologyCheck(ref outTopologyIssues);
        
        if (IsClosed && outTopologyIssues == ShellTopologyIssues.None)
        {
            AdditionalClosedShellTopologyCheck(ref outTopologyIssues);
        }
        
        return outTopologyIssues;
    }

    private void BasicTopologyCheck(ref ShellTopologyIssues outTopologyIssues)
    {
        // This flag is raised for open shells as well as closed ones.
        if (EdgeMap.Values.Any(e => e.IsBoundaryEdge()))
        {
            outTopologyIssues |= ShellTopologyIssues.HasBoundaryEdges;
        }

        // Which per-edge orientation rule applies depends on IsClosed.
        var hasInconsistentEdgeOrientation = IsClosed
            ? EdgeMap.Values.Any(e => !e.HasCorrectClosedShellTopology())
            : EdgeMap.Values.Any(e => !e.HasCorrectOpenShellTopology());
        if (hasInconsistentEdgeOrientation)
        {
            outTopologyIssues |= ShellTopologyIssues.HasInconsistentEdgeOrientation;
        }
        
        // An edge shared by more than two faces is reported as T-shaped.
        if (EdgeMap.Values.Any(e => e.HasMoreThanTwoIncidentFaces()))
        {
            outTopologyIssues |= ShellTopologyIssues.HasTShapedEdges;
        }
    }

    private void AdditionalClosedShellTopologyCheck(ref ShellTopologyIssues outTopologyIssues)
    {
        // V − E + F for a closed orientable surface equals 2 − 2g, which is always even; a cube
        // gives 8 − 12 + 6 = 2. Vertices are counted from the vertex table, not from the edges, so
        // unreferenced entries also shift the result.
        var eulerCharacteristic = _vertices.Count - EdgeMap.Count + Faces.Count;
        if (eulerCharacteristic % 2 != 0)
        {
            outTopologyIssues |= ShellTopologyIssues.EulerCharacteristicIsOdd;
        }
    }
    /// <summary>
    /// For every face with a surface, samples points along each bound edge's curve and asks the
    /// surface whether each point lies on it within Precision. A self-intersecting revolution
    /// surface adds an error code but does not clear the accuracy flag. An edge shared by two faces
    /// is checked against both surfaces, so the same error code can be added several times.
    /// </summary>
    public void CheckGeometry(ILog logger, ICollection<Enum> creationErrorDetails, out bool geometryIsAccurate)
    {
        foreach (var bimIfcFace in Faces)
        {
            var surfaceData = bimIfcFace.SurfaceData;
            if (surfaceData == null || surfaceData.BaseSurface == null)
                continue;

            if (surfaceData.IsSelfIntersectingRevolution)
            {
                creationErrorDetails.Add(PilotSpecialErrorCodes.SelfIntersectingRevolutionSurfaceGeometrySourceError);
            }
            
            foreach (var bimIfcBound in bimIfcFace.Bounds)
            {
                foreach (var (bimIfcEdge, _) in bimIfcBound.OrientedEdges)
                {
                    var curve = bimIfcEdge.Curve;
                    var curvePoints = new StdVectorMbCartPoint3D();
                    // Sample points are written into curvePoints and read back by index below.
                    curve.GetPointsByEvenParamDelta(5, curvePoints);
                    for (ulong i = 0; i < curvePoints.elem_count; i++)
                    {
                        var curvePoint = curvePoints.get_elem(i);
                        if (surfaceData.BaseSurface.PointRelative(curvePoint, Precision) != MbeItemLocation.iLocOnObject)
                        {
                            logger.Warn("Edge curve is too far from face surface");
                            creationErrorDetails.Add(PilotSpecialErrorCodes.EdgeCurveIsTooFarFromFaceSurfaceGeometrySourceError);
                            _geometryIsAccurate = false;
                            // Leaves only this edge's sample loop; the remaining edges and faces
                            // are still checked.
                            break;
                        }
                    }
                }
            }
        }
        // Reports the stored flag, so a shell constructed as inaccurate stays inaccurate even if
        // every sample passes.
        geometryIsAccurate = _geometryIsAccurate;
    }

    /// <summary>
    /// The new faces are appended at the end rather than at the old index, so face order changes.
    /// If oldFace is not in the list, IndexOf returns -1 and RemoveAt throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void SplitFace(BimIfcFace oldFace, IEnumerable<BimIfcFace> newFaces)
    {
        var faceIndex = _faces.IndexOf(oldFace);
        _faces.RemoveAt(faceIndex);
        _faces.AddRange(newFaces);
    }

    /// <summary>
    /// Lazily yields one list per connected component. Each pass starts a breadth-first search from
    /// any unreached edge and spreads through the incident faces of each edge to all edges of those
    /// faces' bounds. Faces with no MbFace are left out, so a component can yield an empty list.
    /// </summary>
    public IEnumerable<List<MbFace>> GetSeparatedComponentsFaces()
    {
        var reachedEdges = new HashSet<IUnorientedEdgeId>();
        // Works on a copy, so removing reached edges leaves EdgeMap intact.
        var notReachedEdges = this.EdgeMap.ToDictionary();
        var queue = new Queue<BimIfcEdge>();
        while (notReachedEdges.Any())
        {
            var firstEdge = notReachedEdges.First().Value;
            queue.Enqueue(firstEdge);
            // Keyed by the nint that each MbFace converts to, so a face reached through several of
            // its edges is listed once.
            var namedGridFaces = new Dictionary<nint, MbFace>();
            while (queue.Any())
            {
                var edge = queue.Dequeue();
                // An edge can be queued several times before it is processed; Add returning false
                // skips repeats.
                if (reachedEdges.Add(edge.EdgeDataId))
                {
                    notReachedEdges.Remove(edge.EdgeDataId);
                    foreach (var face in edge.IncidentFaces)
                    {
                        if (face.MbFace != null)
                        {
                            namedGridFaces.TryAdd(face.MbFace, face.MbFace);
                        }
                        foreach (var bound in face.Bounds)
                        {
                            foreach (var orientedEdgeTuple in bound.OrientedEdges)
                            {
                                if (!reachedEdges.Contains(orientedEdgeTuple.Item1.EdgeDataId))
                                {
                                    queue.Enqueue(orientedEdgeTuple.Item1);
                                }
                            }
                        }
                    }
                }
            }

            yield return namedGridFaces.Values.ToList();
        }
    }

    /// <summary>
    /// Every object gets an id from the single counter nextId, which is also passed by ref to the
    /// conversion helpers, so ids never collide. The root shell is added last. Returns null,
    /// dropping the partly filled container, when a face has SurfaceId -1 or a surface or curve
    /// fails to convert (negative id).
    /// </summary>
    public C3DConvUserObContainer GetObContainer()
    {
        var obContainer = new C3DConvUserObContainer();
        var nextId = 0;
        var surfaceToObSurfaceIdMap = new Dictionary<int, int>();
        var edgeIdToObEdgeId = new Dictionary<IUnorientedEdgeId, int>();
        var vertexIfcIdToObVertexIdMap = new Dictionary<int, int>();
        var faceIds = new StdVectorInt();
        foreach (var ifcFace in _faces)
        {
            if (ifcFace.SurfaceId == -1)
            {
                return null;
            }
            // Faces that share a surface id share one container surface.
            if (!surfaceToObSurfaceIdMap.TryGetValue(ifcFace.SurfaceId, out var obSurfaceId))
            {
                obSurfaceId = MbToObConversionHelper.TryGetObSurface(ifcFace.SurfaceData.BaseSurface, obContainer, ref nextId);
                if (obSurfaceId < 0)
                    return null;
                surfaceToObSurfaceIdMap.Add(ifcFace.SurfaceId, obSurfaceId);
            }

            var obFace = new C3DConvUserObFace();
            // A face's id is reserved before its loops, coedges and edges are numbered, but the
            // face object is added only after all of its loops.
            var obFaceId = nextId++;
            obFace.SetSurface(obSurfaceId);
            var boundIds = new StdVectorInt();
            foreach (var ifcBound in ifcFace.Bounds)
            {
                var obLoop = new C3DConvUserObLoop();
                var obLoopId = nextId++;
                var coedgeIds = new StdVectorInt();
                foreach (var tuple in ifcBound.OrientedEdges)
                {
                    var obCoedge = new C3DConvUserObCoedge();
                    var obCoedgeId = nextId++;
                    // Edges are keyed by their id, so each distinct edge gets its own container
                    // edge.
                    var edgeDataId = tuple.Item1.EdgeDataId;
                    // A cached edge is reused by the coedges of every face that bounds it, and
                    // those coedges differ only in orientation.
                    if (!edgeIdToObEdgeId.TryGetValue(edgeDataId, out var obEdgeId))
                    {
                        var obCurveId = MbToObConversionHelper.TryGetObCurve3D(tuple.Item1.Curve, obContainer, ref nextId);
                        if (obCurveId < 0)
                            return null;
                        var obEdge = new C3DConvUserObEdge();
                        var vert0Lbl = tuple.Item1.Vert0Lbl;
                        // Vertices are shared by label across all edges, so two edges that meet
                        // get the same container vertex.
                        if (!vertexIfcIdToObVertexIdMap.TryGetValue(vert0Lbl, out var obBeginVertexId))
                        {
                            var obVertex = new C3DConvUserObVertex();
                            obBeginVertexId = nextId++;
                            obVertex.SetPosition(MbToObConversionHelper.GetObPrimitive3D(_vertices[vert0Lbl]));
                            obContainer.AddObject(obBeginVertexId, C3DConvUserObObject.C3DConvUserObObject_VERTEX,
                                obVertex);
                            vertexIfcIdToObVertexIdMap.Add(vert0Lbl, obBeginVertexId);
                        }

                        var vert1Lbl = tuple.Item1.Vert1Lbl;
                        if (!vertexIfcIdToObVertexIdMap.TryGetValue(vert1Lbl, out var obEndVertexId))
                        {
                            var obVertex = new C3DConvUserObVertex();
                            obEndVertexId = nextId++;
                            obVertex.SetPosition(MbToObConversionHelper.GetObPrimitive3D(_vertices[vert1Lbl]));
                            obContainer.AddObject(obEndVertexId, C3DConvUserObObject.C3DConvUserObObject_VERTEX,
                                obVertex);
                            vertexIfcIdToObVertexIdMap.Add(vert1Lbl, obEndVertexId);
                        }
                        
                        obEdge.SetCurve(obCurveId);
                        obEdge.SetBegvertex(obBeginVertexId);
                        obEdge.SetEndvertex(obEndVertexId);
                        
                        // The edge's own id is taken after its curve and vertex ids.
                        obEdgeId = nextId++;
                        edgeIdToObEdgeId.Add(edgeDataId, obEdgeId);
                        obContainer.AddObject(obEdgeId, C3DConvUserObObject.C3DConvUserObObject_EDGE, obEdge);
                    }
                    obCoedge.SetOrientation(tuple.Item2);
                    obCoedge.SetEdge(obEdgeId);
                    obContainer.AddObject(obCoedgeId, C3DConvUserObObject.C3DConvUserObObject_COEDGE,
                        obCoedge);
                    coedgeIds.push_back(obCoedgeId);
                }

                obLoop.SetCoedges(coedgeIds);
                boundIds.push_back(obLoopId);
                obContainer.AddObject(obLoopId, C3DConvUserObObject.C3DConvUserObObject_LOOP, obLoop);
            }

            obFace.SetLoops(boundIds);
            obFace.SetSense(ifcFace.SameSense);
            obContainer.AddObject(obFaceId, C3DConvUserObObject.C3DConvUserObObject_FACE, obFace);
            faceIds.push_back(obFaceId);
        }
        var obShell = new C3DConvUserObShell();
        obShell.SetClosed(IsClosed);
        obShell.SetFaces(faceIds);
        // Taken last, so the shell has the highest id; it becomes the container's root.
        var shellId = nextId++;
        obContainer.AddObject(shellId, C3DConvUserObObject.C3DConvUserObObject_SHELL, obShell);
        obContainer.SetRootId(shellId);
        return obContainer;
    }

    /// <summary>
    /// A face with one bound of exactly three edges becomes one triangle directly. Any other face
    /// with a surface goes through TryTriangulateByC3DAlgorithm, and a failure there makes the
    /// whole method return null. A face that is neither is skipped. Grid points are shared by
    /// vertex label across all faces, and point ids follow the order of AddPoint calls.
    /// </summary>
    public MbGrid GetGrid()
    {
        var grid = new MbExactGrid();
        int nextPointId = 0;
        var vertexIfcIdToGridPointIdMap = new Dictionary<int, int>();

        foreach (var ifcFace in Faces)
        {
            if (ifcFace.Bounds.Count == 1 && ifcFace.Bounds[0].OrientedEdges.Count == 3)
            {
                var trianglePoints = new int[3];
                for (int i = 0; i < ifcFace.Bounds[0].OrientedEdges.Count; i++)
                {
                    var tuple = ifcFace.Bounds[0].OrientedEdges[i];
                    // Takes the end of each edge in traversal direction: edges A→B forward, B→C
                    // forward and C→A stored as A→C backward give B, C, A.
                    var pointInd = tuple.Item2 ? tuple.Item1.Vert1Lbl : tuple.Item1.Vert0Lbl;
                    if (!vertexIfcIdToGridPointIdMap.TryGetValue(pointInd, out var pointId))
                    {
                        pointId = nextPointId++;
                        grid.AddPoint(_vertices[pointInd]);
                        vertexIfcIdToGridPointIdMap.Add(pointInd, pointId);
                    }
                    trianglePoints[i] = pointId;
                }
                grid.GetMbGrid().AddTriangle(Convert.ToUInt32(trianglePoints[0]), Convert.ToUInt32(trianglePoints[1]), Convert.ToUInt32(trianglePoints[2]), true);
            }
            else if (ifcFace.SurfaceData?.BaseSurface != null && 
                     !TryTriangulateByC3DAlgorithm(ifcFace, vertexIfcIdToGridPointIdMap, ref nextPointId, grid))
            {
                return null;
            }
        }
        return grid.GetMbGrid();
    }

    /// <summary>
    /// Projects each bound's edge curves onto the face surface to build parameter-space contours,
    /// with outer bounds first (OrderByDescending puts true ahead of false). It then builds regions
    /// and requires exactly one region that keeps every contour. Vertex lists are reordered to the
    /// region's contour order and sense, the region is triangulated, and triangle point indices are
    /// mapped back to vertex labels. Returns false if a projection fails or the region test fails,
    /// leaving any points already added to the grid.
    /// </summary>
    private bool TryTriangulateByC3DAlgorithm(BimIfcFace face,
        Dictionary<int, int> vertexIfcIdToGridPointIdMap, ref int nextPointId, MbExactGrid grid)
    {
        var surface = face.SurfaceData?.BaseSurface;
        var rparrayContour = new RparrayMbContour(0, 1);
        var contourData = new List<(MbContour contour, int sense, List<int> vertexIds, List<MbCartPoint> uvCoordinates)>();
        foreach (var bound in face.Bounds.OrderByDescending(b => b.IsOuter))
        {
            var contour = new MbContour();
            var vertexIds = new List<int>();
            for (int i = 0; i < bound.OrientedEdges.Count; i++)
            {
                var tuple = bound.OrientedEdges[i];
                // Takes the start vertex in traversal direction, paired with the curve or its
                // inverse so that the vertex and the segment's start agree.
                var ind = tuple.Item2 ? tuple.Item1.Vert0Lbl : tuple.Item1.Vert1Lbl;
                vertexIds.Add(ind);
                var edgeCurve = tuple.Item2 ? tuple.Item1.Curve : tuple.Item1.CurveInverse;
                using var curve3DVect = C3DHelpers.GetCurve3DVect();
                // Each edge must project to exactly one curve; no result or a split result fails
                // the whole face.
                if (action_surface_curve_c.CurveProjection(face.SurfaceData.BaseSurface,
                        edgeCurve, null, true, false, curve3DVect) != MbResultType.mrOk ||
                    curve3DVect.elem_count != 1)
                {
                    return false;
                }

                var curve = curve3DVect.get_elem(0).AsSurfaceCurve().GetCurve();

                contour.SegmentsAdd(curve);

            }

            contour.CheckClosed(1e-10);

            // Records each contour's sense before region building so it can be compared with the
            // sense the region gives it; uv coordinates are not filled here.
            contourData.Add((contour, contour.GetSense(), vertexIds, null));
            rparrayContour.Add(contour);
        }

        var unifiedRegions = new RparrayMbRegion();
        region_c.GetCorrectRegions(rparrayContour, true, unifiedRegions);
        if (C3DHelpers.EnumerateContoursInRegions(unifiedRegions).Count() < face.Bounds.Count)
            //some contours was excluded, meaning that there are crossing bounds
        {
            return false;
        }

        // A face's bounds must form one region; two disjoint outer loops give two regions and
        // fail.
        if (unifiedRegions.Count != 1)
        {
            return false;
        }

        var region = unifiedRegions.First();
        // Maps each region contour, by its nint handle, to its position so contourData can be
        // sorted into region order; the lookup during sorting needs the region to hold the same
        // contour objects added above.
        var contoursOrderMap = new Dictionary<nint, ulong>();
        var contoursCount = region.GetContoursCount();
        var contoursSenses = new int[contoursCount];
        for (ulong contourNum = 0; contourNum < contoursCount; contourNum++)
        {
            var contour = region.GetContour(contourNum);
            contoursOrderMap[contour] = contourNum;
            contoursSenses[contourNum] = contour.GetSense();
        }

        contourData.Sort((c0, c1) => contoursOrderMap[c0.contour].CompareTo(contoursOrderMap[c1.contour]));

        for (int i = 0; i < contourData.Count; i++)
        {
            var data = contourData[i];
            var actualSense = contoursSenses[i];
            // A sense of 0 is left as is. Reversing all but the first entry flips direction but
            // keeps the starting vertex: [A,B,C,D] becomes [A,D,C,B].
            if (data.sense != 0 && actualSense != data.sense)
            {
                data.vertexIds.Reverse(1, data.vertexIds.Count - 1);
                data.uvCoordinates?.Reverse(1, data.uvCoordinates.Count - 1);
            }
        }

        var triangulationResult = new MbPlanarGrid();
        mesh_plane_grid_c.TriangulateRegion(region, 0, triangulationResult);

        // Concatenated in region order, so triangulation point indices are read as running through
        // the contours' vertices in that order: with a 4-vertex outer contour and a 3-vertex hole,
        // indices 0–3 are the outer vertices and 4–6 the hole's.
        var corellationFromInnerTopoToTriangleIds =
            contourData.SelectMany(c => c.vertexIds).ToList();

        for (ulong triangleInd = 0; triangleInd < triangulationResult.GetTrianglesCount(); triangleInd++)
        {
            ulong p0 = 0, p1 = 0, p2 = 0;
            triangulationResult.GetTriangle(triangleInd, ref p0, ref p1, ref p2);
            var trianglePoints = new List<int>(3);
            var inds = new int[]
            {
                corellationFromInnerTopoToTriangleIds[Convert.ToInt32(p0)],
                corellationFromInnerTopoToTriangleIds[Convert.ToInt32(p1)],
                corellationFromInnerTopoToTriangleIds[Convert.ToInt32(p2)]
            };
            foreach (var ifcVertexId in inds)
            {
                // Uses the same label-to-point map as GetGrid, so vertices shared with other faces
                // are reused.
                if (!vertexIfcIdToGridPointIdMap.TryGetValue(ifcVertexId, out var pointId))
                {
                    pointId = nextPointId++;
                    grid.AddPoint(_vertices[ifcVertexId]);
                    vertexIfcIdToGridPointIdMap.Add(ifcVertexId, pointId);
                }

                trianglePoints.Add(pointId);
            }

            grid.GetMbGrid()
                .AddTriangle(Convert.ToUInt32(trianglePoints[0]), Convert.ToUInt32(trianglePoints[1]),
                    Convert.ToUInt32(trianglePoints[2]));
        }

        return true;
    }
}
