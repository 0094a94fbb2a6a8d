/*
 * Converts IFC face-based boundary geometry, either a connected face set of poly loops or a
 * polygonal face set of indexed coordinates, into a solid built from the Net modelling types.
 * CollectFaceData gathers points and vertices and, for each face, its vertex-index loops and a
 * fitted plane. CollectEdgeData then groups every loop edge by its unordered vertex pair and
 * builds one curve edge for each pair of faces meeting there, and CreateFaces assembles loops and
 * faces from those oriented edges. CreateSolid runs these steps in that order, because face
 * indices stored in the edge map are positions in the face list. Reset disposes and clears all
 * collected state, and CreateSolidByFaceData calls it, so one converter can serve the next solid.
 */
using Math = System.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.IO;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProductExtension;

using Net;
using Welletec.Pilot.BimServer.ParserCore;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    /// <summary>
    /// Generic holder that exposes a single settable Data value.
    /// </summary>
    public class BimIfcDataSource<T>
    {
        public T Data{ get; set; }
    };

    class Loop
    {
        /// <summary>
        /// Indices into the converter's point list, in traversal order; the closing edge runs from
        /// the last index back to the first.
        /// </summary>
        public List<int> aVertices = new List<int>();
    };

    class FaceData
    {
        /// <summary>
        /// Stays null until UpdateFacePlane succeeds; faces are stored in the converter's face list
        /// only once they have a plane.
        /// </summary>
        public MbPlane pPlane   = null;
        /// <summary>
        /// Whether the plane's normal points the same way as the vector accumulated from the outer
        /// loop's order in UpdateFacePlane.
        /// </summary>
        public bool    sense    = true;
        /// <summary>
        /// The first loop is the one the plane was fitted to; any later loops are inner bounds.
        /// </summary>
        public List<Loop> aLoops = new List<Loop>();
    };

    // Occurance of face in a edge loop
    class Face
    {
        /// <summary>
        /// Base line and oriented edge are filled in later, by CollectEdgeData and
        /// buildEdgeIntersections respectively.
        /// </summary>
        public Face(int idx, bool iSense) { faceIdx = idx; edgeSense = iSense; baseLine = null; pOrEdge = null; }
        /// <summary>
        /// Edge endpoints projected into the face plane's parameters, used as that face's trace
        /// when building the intersection curve.
        /// </summary>
        public MbLineSegment baseLine = null;
        public MbOrientedEdge pOrEdge = null;
        public int faceIdx;
        /// <summary>
        /// True when the loop runs from the smaller vertex index to the larger, matching the edge
        /// key's order.
        /// </summary>
        public bool edgeSense;
    };

    class EdgeData
    {
        public EdgeData() { aFaces = new List<Face>(); }
        public List<Face> aFaces;

        /// <summary>
        /// Returns the oriented edge of the first occurrence belonging to the given face, or null
        /// when the face does not use this edge or the edge has not been built yet.
        /// </summary>
        public MbOrientedEdge GetOrEdge(int iFaceIdx)
        {
            var face = aFaces.FirstOrDefault(x => x.faceIdx == iFaceIdx);
            return face?.pOrEdge;
        }
    }



    class IfcFaceBasedBrepConverter
    {
        /// <summary>
        /// The oriented edges and base lines are gathered from the edge map before anything is
        /// cleared, since the map is the only place that holds them. Each stored face has a
        /// non-null plane, which the plane loop relies on.
        /// </summary>
        public void Reset()
        { 
            foreach (MbCartPoint3D pt in _aPoints)
                pt.Dispose();
            _aPoints.Clear();
            _pointsMap.Clear();
            
            var facesWithOr = _vertToEdgesMap.Select(x => x.Value).SelectMany(x => x.aFaces).Select(x => x).ToList();
            var bSegs = facesWithOr.Select(x => x.baseLine).ToList();
            var orEdges = facesWithOr.Select(x => x.pOrEdge).ToList();

            foreach (MbFace pFace in _faceCache)
                pFace.Dispose();
            _faceCache.Clear();
            foreach (MbLoop pLoop in _loopCache)
                pLoop.Dispose();
            _loopCache.Clear();

            foreach (MbOrientedEdge pEdge in orEdges)
                pEdge.Dispose();
            foreach (MbLineSegment pLine  in bSegs)
                pLine.Dispose();

            foreach (MbVertex pVert in _apVertices)
                pVert.Dispose();
            _apVertices.Clear();

            foreach (FaceData item in _aFaceData)            
                item.pPlane.Dispose();            
            _aFaceData.Clear();

            _vertToEdgesMap.Clear();
        }

        /// <summary>
        /// Picks three well-spread loop vertices for the plane and, from the whole loop, a winding
        /// vector that decides the face sense. Returns false, leaving the plane unset, for fewer
        /// than three vertices or a near-zero accumulated vector.
        /// </summary>
        private bool UpdateFacePlane(Loop iLoopData, FaceData ioFaceData)
        {
            int count = iLoopData.aVertices.Count();
            if (count < 3) return false;
            int[] indices = { 0, 1, 2 };
            // For more than three vertices: indices[1] becomes the vertex farthest from the first,
            // indices[2] the vertex farthest from the line through those two. Unit square 0..3:
            // vertex 2 is farthest (squared distance 2), vertices 1 and 3 tie off that line and
            // strict > keeps 1, then the swap gives {0,1,2}.
            if (count > 3)
            { 
                var start = _aPoints[iLoopData.aVertices[0]];
                double maxd2 = 0;
                for (int i = 0; i < count; i++)
                {
                    var pt = _aPoints[iLoopData.aVertices[i]];
                    double d2 = start.DistanceToPoint2(pt);
                    if (d2 > maxd2)
                    {
                        maxd2 = d2;
                        indices[1] = i;
                    }
                }                

                double maxd = 0;
                var otherPt = _aPoints[iLoopData.aVertices[indices[1]]];
                var line = new MbLine3D(start, otherPt);
                for (int i = 0; i < count; i++)
                {
                    var pt = _aPoints[iLoopData.aVertices[i]];
                    double d = line.DistanceToPoint(pt);
                    if (d > maxd)
                    {
                        maxd = d;
                        indices[2] = i;
                    }
                }
                // Sorting the two picked indices keeps the three plane points in loop order, so
                // the plane's orientation follows the loop.
                if(indices[1] > indices[2])
                {
                    var tmp = indices[1];
                    indices[1] = indices[2];
                    indices[2] = tmp;
                }
            }
            // Fans from the first vertex: walking backwards from the last vertex, each consecutive
            // pair of vectors from vertex 0 is fed into AddVecM and summed.
            var normSum = new MbVector3D();
            var from1 = _aPoints[iLoopData.aVertices[0]];
            var norm1 = _aPoints[iLoopData.aVertices[count-1]].Sub(from1);
            for (int i = count - 2; i > 0; i--)
            {
                var norm2 = _aPoints[iLoopData.aVertices[i]].Sub(from1);
                normSum.AddVecM(norm2, norm1);
                norm1 = norm2;
            }
            
            // Half the accumulated length is compared with 1e-6; at or below that the loop is
            // rejected.
            var len = normSum.Length()/2; // biased           
            if (len < 1e-6 || Math.Abs(len-1e-6)<double.Epsilon)            
                return false;
            if (!normSum.Normalize())
                return false;

            ioFaceData.pPlane = new MbPlane(_aPoints[iLoopData.aVertices[indices[0] ]], _aPoints[iLoopData.aVertices[indices[1]]], _aPoints[iLoopData.aVertices[indices[2]]]);
            // Sense is true when MulD of the plane normal with the accumulated vector is positive.
            ioFaceData.sense = GetPlaneNormal(ioFaceData.pPlane).MulD(normSum) > 0;           
            return true;
        }

        /// <summary>
        /// Reads the plane normal at parameters (0, 0).
        /// </summary>
        private MbVector3D GetPlaneNormal(MbPlane iPlane)
        {
            var normal = new MbVector3D();
            var norm_u = 0.0;
            var norm_v = 0.0;
            iPlane.Normal(ref norm_u, ref norm_v, normal);
            return normal;
        }

        /// <summary>
        /// Converts an IFC poly loop into a Loop of point indices; loops with fewer than three
        /// points are rejected.
        /// </summary>
        private bool AddFaceBound(IIfcPolyLoop ipLoop, bool iOrientation, bool iUpdatePlane, FaceData ioFaceData)
        {
            if(ipLoop.Polygon.Count<3)
                return false;
            var loopData = new Loop();

            // fill loop
            foreach (IIfcCartesianPoint sPoint in ipLoop.Polygon)
            {
                int pointIdx;
                // Points are shared by entity label, so faces that reference the same
                // IfcCartesianPoint get the same vertex index and their common edges get the same
                // key. Equal coordinates under different labels stay separate vertices.
                if (!_pointsMap.ContainsKey(sPoint.EntityLabel))
                {
                    pointIdx = _aPoints.Count();
                    var pt = new MbCartPoint3D((double)sPoint.Coordinates[0].Value, (double)sPoint.Coordinates[1].Value, (double)sPoint.Coordinates[2].Value);
                    _aPoints.Add(pt);
                    // _apVertices grows in step with _aPoints, so one index addresses both.
                    _apVertices.Add(new MbVertex(pt));
                    _pointsMap.Add(sPoint.EntityLabel, pointIdx);
                }
                else
                    pointIdx = _pointsMap[sPoint.EntityLabel];
                loopData.aVertices.Add(pointIdx);
            }            
            // A false IFC orientation reverses the loop, so later edge senses and the plane follow
            // the face's actual direction.
            if (!iOrientation)
                 loopData.aVertices.Reverse();

            // Only the outer bound fits the plane; inner bounds are added with the plane left as
            // is.
            if (iUpdatePlane && !UpdateFacePlane(loopData, ioFaceData))
                return false;

            ioFaceData.aLoops.Add(loopData);
            return true;
        }       
        /// <summary>
        /// Rejects faces without a plane. Otherwise passes only if some loop has a vertex, from the
        /// third on, off the line through that loop's first two vertices; once one such vertex is
        /// found the face passes.
        /// </summary>
        private bool CheckFace(FaceData iFaceData)
        {
            if (iFaceData.pPlane == null)
                return false;
            
            var checkCoplanarity = true;
            for (int iloop = 0; iloop < iFaceData.aLoops.Count(); iloop++)
            {
                var pLoop = iFaceData.aLoops[iloop];
                var vertCount = pLoop.aVertices.Count();
                var firstLine = new MbLine3D();
                if(vertCount>2)
                    firstLine.Init(_aPoints[pLoop.aVertices[0]], _aPoints[pLoop.aVertices[1]]);
                
                for (int i = 0; i < vertCount; i++)
                {
                    var pt = _aPoints[pLoop.aVertices[i]];
                    iFaceData.pPlane.DistanceToPoint(pt);
                    if (checkCoplanarity && i >= 2 && Math.Abs(firstLine.DistanceToPoint(pt)) > double.Epsilon)
                    { 
                        checkCoplanarity = false;
                    }
                }
            }
            return !checkCoplanarity;
        }

        public void CollectFaceData(IIfcConnectedFaceSet ipConnectedFaceSet)
        {
            foreach (IIfcFace pFace in ipConnectedFaceSet.CfsFaces)
                CollectFaceData(pFace);
        }

        /// <summary>
        /// Every coordinate becomes a point and vertex with no sharing, and IFC's 1-based indices
        /// become 0-based (index 1 addresses point 0). The indices address _aPoints from 0, so the
        /// list is expected to be empty on entry, as Reset leaves it.
        /// </summary>
        public void CollectFaceData(IIfcPolygonalFaceSet faceSet)
        {
            var coordlist = faceSet.Coordinates.CoordList;
            foreach (var coord in coordlist)
            {
                var pt = new MbCartPoint3D((double)coord[0].Value, (double)coord[1].Value, (double)coord[2].Value);
                _aPoints.Add(pt);
                _apVertices.Add(new MbVertex(pt));
            }

            // Faces are read only when PnIndex is empty; otherwise no face data is added.
            if (!faceSet.PnIndex.Any())
            {
                foreach (var face in faceSet.Faces)
                {
                    var curFace = new FaceData();
                    var curLoop = new Loop();
                    foreach (var pointIdx in face.CoordIndex)
                    {
                        curLoop.aVertices.Add((int)(long)pointIdx-1);
                    }
                    curFace.aLoops.Add(curLoop);

                    var indexedPolygonalFaceWithVoids = face as IIfcIndexedPolygonalFaceWithVoids;
                    if (indexedPolygonalFaceWithVoids != null)
                    {
                        foreach (var idxListCoord in indexedPolygonalFaceWithVoids.InnerCoordIndices)
                        {
                            var innerLoop = new Loop();
                            foreach (var voidIndex in idxListCoord)
                                innerLoop.aVertices.Add((int)(long)voidIndex-1);
                            curFace.aLoops.Add(innerLoop);
                        }
                    }
                    // The plane is fitted to the outer loop only, and CheckFace is not applied on
                    // this path.
                    if (UpdateFacePlane(curLoop, curFace))
                        _aFaceData.Add(curFace);
                }
            }
        }

        /// <summary>
        /// A single poly-loop bound is taken as the outer loop whatever its bound type. With
        /// several bounds, an IIfcFaceOuterBound poly loop is required, and without one the face is
        /// dropped.
        /// </summary>
        public void CollectFaceData(IIfcFace ipFace)
        {
            FaceData faceData = new FaceData();

            if (ipFace.Bounds.Count() == 1)
            {
                var bound = ipFace.Bounds.FirstOrDefault();
                if (bound?.Bound is IIfcPolyLoop loop)
                {
                    // A failed AddFaceBound leaves the plane null, and CheckFace then rejects the
                    // face.
                    AddFaceBound(loop, (bool)bound.Orientation.Value, true, faceData);
                    if (CheckFace(faceData))
                        _aFaceData.Add(faceData);
                    return;
                }
            }

            var os = ipFace.Bounds.FirstOrDefault(x => x is IIfcFaceOuterBound);
            bool foundOuterBound = false;
            if (os != null)
            {
                var outerLoop = os.Bound as IIfcPolyLoop;
                if (outerLoop != null)
                {
                    AddFaceBound(outerLoop, (bool)os.Orientation.Value, true, faceData);
                    foundOuterBound = true;
                }
            }

            if (!foundOuterBound)
                return;
            
            foreach (IIfcFaceBound pBound in ipFace.Bounds)
            {
                if (pBound is IIfcFaceOuterBound)
                    continue;
                // Inner bounds that are not poly loops are skipped.
                if (pBound.Bound is IIfcPolyLoop innerLoop)
                    AddFaceBound(innerLoop, (bool)pBound.Orientation.Value, false, faceData);
            }

            if (CheckFace(faceData))
                _aFaceData.Add(faceData);
        }

        /// <summary>
        /// Index into this list is the vertex id used in loops, edge keys and _apVertices.
        /// </summary>
        private List<MbCartPoint3D> _aPoints = new List<MbCartPoint3D>();
        private List<MbVertex> _apVertices = new List<MbVertex>();
        private Dictionary<int, int> _pointsMap = new Dictionary<int, int>();
        /// <summary>
        /// Index into this list is the face id stored in Face.faceIdx and looked up again in
        /// CreateFaces, so the list must not change between CollectEdgeData and CreateFaces.
        /// </summary>
        private List<FaceData> _aFaceData = new List<FaceData>();

        // from vertices pair get occurence of edge - faces
        Dictionary<Tuple<int, int>, EdgeData> _vertToEdgesMap = new Dictionary<Tuple<int, int>, EdgeData>();

        /// <summary>
        /// Orders the pair so both traversal directions map to one key, e.g. (7, 3) and (3, 7) both
        /// give (3, 7).
        /// </summary>
        public Tuple<int, int> makeUEdge(int iPoint1Idx, int iPoint2Idx)
        {
            if(iPoint1Idx <= iPoint2Idx)
                return new Tuple<int, int>(iPoint1Idx, iPoint2Idx);
            return new Tuple<int, int>(iPoint2Idx, iPoint1Idx);
        }

        /// <summary>
        /// Loops and faces created here are kept only so Reset can dispose them.
        /// </summary>
        List<MbFace> _faceCache = new List<MbFace>();
        List<MbLoop> _loopCache = new List<MbLoop>();

        private List<MbFace> CreateFaces()
        {
            var resFaces = new List<MbFace>();
            for (int i = 0; i < _aFaceData.Count; i++)
            {
                var faceData = _aFaceData[i];
                var mbLoops = new List<MbLoop>();
                for (int loopIndex = 0; loopIndex < faceData.aLoops.Count(); loopIndex++)
                {
                    var loopData = faceData.aLoops[loopIndex];
                    var vertCount = loopData.aVertices.Count();
                    var loop = new Net.MbLoop();
                    for (int iV = 0; iV < vertCount; iV++)
                    {
                        // Same key construction as CollectEdgeData over the same loops, so the
                        // lookup always finds an entry; a null oriented edge is simply left out of
                        // the loop.
                        var edge = makeUEdge(loopData.aVertices[iV], loopData.aVertices[(iV + 1) % vertCount]);

                        var orEdge = _vertToEdgesMap[edge].GetOrEdge(i);
                        if (orEdge != null)
                            loop.AddEdge(orEdge);
                    }
                    _loopCache.Add(loop);
                    mbLoops.Add(loop);
                }

                var mbFace = new MbFace(faceData.pPlane.GetMbSurface(), faceData.sense);
                foreach (var loop in mbLoops)
                {
                    mbFace.AddLoop(loop);
                }
                // Each face gets the plane surface, its sense and all its loops, outer loop first.
                mbFace.UpdateSurfaceBounds(false);
                resFaces.Add(mbFace);
                _faceCache.Add(mbFace);
            }
            return resFaces;
        }

        public MbSpaceItem GetPlaneCopy(MbPlane plane)
        {
            return plane.Duplicate(null);
        }

        public MbPlaneItem GetLineCopy(MbLineSegment line)
        {
            return line.Duplicate(null);
        }
        
        public MbSolid CreateSolid(IIfcConnectedFaceSet ipConnectedFaceSet)
        {
            CollectFaceData(ipConnectedFaceSet);
            return CreateSolidByFaceData();
        }

        public MbSolid CreateSolid(IIfcPolygonalFaceSet polygonalFaceSet)
        {
            CollectFaceData(polygonalFaceSet);
            return CreateSolidByFaceData();
        }

        /// <summary>
        /// Requires face data collected beforehand. The shell is duplicated and the duplicate is
        /// passed on, taken before the original shell and all collected objects are released by
        /// Reset. The finally block disposes the duplicate after solid creation, whether it
        /// succeeds or throws.
        /// </summary>
        private MbSolid CreateSolidByFaceData()
        {
            CollectEdgeData();

            var faces = CreateFaces();

            var faceShell = new MbFaceShell();
            foreach (var face in faces)
                faceShell.AddFace(face);

            faceShell.CheckClosed(false);
            var duplicateFaceShell = faceShell.Duplicate(null);
            try
            {
                faceShell.Dispose();
                Reset();
                return action_solid_c.CreateSolid(duplicateFaceShell, NameMakerFactory.Create());
            }
            finally
            {
                duplicateFaceShell?.Dispose();
            }
        }

        /// <summary>
        /// True only for a face with exactly one loop of exactly three vertices.
        /// </summary>
        public bool CheckOnlyTriangleLoops(int idFace)
        {
            FaceData fd = _aFaceData[idFace];
            if(fd.aLoops.Count()!=1)
                return false;
            for (int i = 0; i < fd.aLoops.Count(); i++)
            {
                if (fd.aLoops[i].aVertices.Count() != 3)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Walks every loop edge, closing edge included, and records for each unordered vertex pair
        /// which faces use it, in which direction, and the edge's projection into that face's
        /// plane. Loop [5, 2, 9] gives keys (2, 5) false, (2, 9) true, (5, 9) false.
        /// </summary>
        public void CollectEdgeData()
        {
            for (int iFace = 0; iFace < _aFaceData.Count(); iFace++)
            {
                var faceData = _aFaceData[iFace];
                for (int iLoop = 0; iLoop < faceData.aLoops.Count(); iLoop++)
                {
                    var loopData = faceData.aLoops[iLoop];
                    for (int vertCount = loopData.aVertices.Count(), iV = 0; iV < vertCount; iV++)
                    {
                        var edge = makeUEdge(loopData.aVertices[iV], loopData.aVertices[(iV + 1) % vertCount]);
                        EdgeData edgeData = null;
                        if (_vertToEdgesMap.ContainsKey(edge))
                            edgeData = _vertToEdgesMap[edge];
                        else
                        {
                            edgeData = new EdgeData();
                            _vertToEdgesMap[edge] = edgeData;
                        }
                        // Edge sense compares the key's first index with the vertex the loop
                        // leaves from.
                        var isSameOrientation = edge.Item1 == loopData.aVertices.ElementAt(iV);
                        var newFaceData = new Face(iFace, isSameOrientation);
                        double[,] aProjPoints = new double[2,2];
                        // Each endpoint is projected onto the face's plane and two parameters per
                        // point are written into aProjPoints.
                        faceData.pPlane.GetPointProjection(_aPoints[edge.Item1], true, ref aProjPoints[0,0], ref aProjPoints[0, 1], true, null);
                        faceData.pPlane.GetPointProjection(_aPoints[edge.Item2], true, ref aProjPoints[1, 0], ref aProjPoints[1, 1], true, null);
                        newFaceData.baseLine = new MbLineSegment(aProjPoints[0,0], aProjPoints[0,1], aProjPoints[1,0], aProjPoints[1,1]);
                        edgeData.aFaces.Add(newFaceData);
                    }
                }
            }
            // Curves are built only after all faces have been recorded, so each edge sees every
            // face that uses it.
            foreach (var edgeData in _vertToEdgesMap)            
                buildEdgeIntersections(edgeData.Key, edgeData.Value);            
        }

        /// <summary>
        /// Pairs occurrences in list order (0 with 1, 2 with 3, ...) and builds one intersection
        /// curve per pair from the two planes and their base lines. With an odd count the last
        /// occurrence is paired with itself and gets build type -1 instead of Auto; e.g. three
        /// occurrences give (0, 1) and (2, 2).
        /// </summary>
        private void buildEdgeIntersections(Tuple<int, int> iEdge, EdgeData ioEdgeData)
        {
            var edgePt1 = iEdge.Item1;
            var edgePt2 = iEdge.Item2;
            var aFaces = ioEdgeData.aFaces;
            for (int face = 0; face < aFaces.Count; face += 2)
            {
                var nextFace = face + 1 < aFaces.Count ? face + 1 : face;
                MbeCurveBuildType buildType = face != nextFace ? MbeCurveBuildType.Auto : (MbeCurveBuildType)(-1);

                using (var intCurve = new MbSurfaceIntersectionCurve(_aFaceData[aFaces[face].faceIdx].pPlane.GetMbSurface(), aFaces[face].baseLine.GetMbCurve(), _aFaceData[aFaces[nextFace].faceIdx].pPlane.GetMbSurface(), aFaces[nextFace].baseLine.GetMbCurve(), buildType, true, true, null))
                {
                    // Both occurrences of a pair share one curve edge between the same two
                    // vertices; each gets its own oriented edge carrying that face's sense.
                    using (var occ1 = new MbCurveEdge(_apVertices[edgePt1], _apVertices[edgePt2], intCurve, true))
                    {
                        aFaces[face].pOrEdge = new MbOrientedEdge(occ1, aFaces[face].edgeSense);
                        if (face != nextFace)
                            aFaces[nextFace].pOrEdge = new MbOrientedEdge(occ1, aFaces[nextFace].edgeSense);
                    }
                }
            }
        }
    }
}
