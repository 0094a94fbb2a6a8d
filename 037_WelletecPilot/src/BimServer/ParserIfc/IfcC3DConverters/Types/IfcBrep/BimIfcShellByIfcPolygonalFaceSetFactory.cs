/*
 * Converts an IFC polygonal face set into shell data of planar faces, shared polyline edges and
 * vertices keyed by coordinate index. CreateBimShellData walks each face, fits a plane to its
 * outer loop and hands every loop to AddBound. AddBound turns consecutive index pairs into edges
 * and reuses an edge when a later face names the same pair, recording whether that face runs along
 * it forwards or backwards. Faces, vertices and edges build up in instance fields that are never
 * cleared, so one factory instance serves one face set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Welletec.Pilot.BimServer.ParserCore;
using log4net;
using Net;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    internal class BimIfcShellByIfcPolygonalFaceSetFactory
    {
        private readonly ILog _logger;
        /// <summary>
        /// Caller-owned sink: codes are added for non-planar loops and for failed edge creation,
        /// and nothing is removed.
        /// </summary>
        private readonly ICollection<Enum> _creationErrorDetails;
        /// <summary>
        /// Keyed by the 1-based coordinate index from the edge id, so a point shared by several
        /// faces is stored once; the first point seen for a key wins.
        /// </summary>
        private readonly Dictionary<int, MbCartPoint3D> _vertices = new Dictionary<int, MbCartPoint3D>();
        /// <summary>
        /// One entry per unordered pair of point indices, so faces that share a side share a single
        /// edge object.
        /// </summary>
        private readonly Dictionary<IUnorientedEdgeId, BimIfcEdge> _advancedEdgeMap = new Dictionary<IUnorientedEdgeId, BimIfcEdge>();
        private readonly List<BimIfcFace> _faces = new List<BimIfcFace>();
        /// <summary>
        /// Tolerance for the point-on-plane test, also passed through to the shell data.
        /// </summary>
        private readonly double _precision;

        public BimIfcShellByIfcPolygonalFaceSetFactory(ILog logger, ICollection<Enum> creationErrorDetails, double precision)
        {
            _logger = logger;
            _creationErrorDetails = creationErrorDetails;
            _precision = precision;
        }

        /// <summary>
        /// Returns null when any loop has fewer than three indices; faces built up to that point
        /// stay in the fields.
        /// </summary>
        public BimIfcShellData CreateBimShellData(IIfcPolygonalFaceSet ifcPolygonalFaceSet)
        {
            var boundingBox = new MbCube();
            // The box covers every listed coordinate, including any that no face references.
            foreach (IItemSet<IfcLengthMeasure> coord in ifcPolygonalFaceSet.Coordinates.CoordList)
            {
                boundingBox.Expand(new MbCartPoint3D(coord[0], coord[1], coord[2]));
            }
            
            var geometryIsAccurate = true;
            var hasCreationErrors = false;
            // Each face is added to the list before its loops are checked, so even faces whose
            // bounds fail end up in the list.
            for (var faceIdx = 0; faceIdx < ifcPolygonalFaceSet.Faces.Count; faceIdx++)
            {
                var ifcPolygonalFace = ifcPolygonalFaceSet.Faces[faceIdx];
                var newFace = new BimIfcFace(ifcPolygonalFace.EntityLabel);
                _faces.Add(newFace);
                
                var loopIndices = ifcPolygonalFace.CoordIndex;
                var loopPolygonPoints = loopIndices.Select(i => GetPoint(ifcPolygonalFaceSet, i)).ToArray();
                // When no plane can be fitted, the face keeps no surface, and AddBound then skips
                // its planarity check.
                if (C3DHelpers.TryGetPolygonPlane(loopPolygonPoints, out var facePlane))
                {
                    newFace.SurfaceId = ifcPolygonalFace.EntityLabel;
                    newFace.SurfaceData = new SurfaceData(facePlane.AsMbSurface());
                }
                
                // The outer loop gets bound id 0, and inner loops get ids 1, 2 and so on.
                if (!AddBound(newFace, loopIndices, loopPolygonPoints, true, 0, ifcPolygonalFace.EntityLabel, ref geometryIsAccurate))
                {
                    hasCreationErrors = true;
                }

                // Voids are added as extra non-outer bounds on the same face and reuse the plane
                // taken from the outer loop.
                if (ifcPolygonalFace is IIfcIndexedPolygonalFaceWithVoids ifcFaceWithVoids)
                {
                    for (var innerIdx = 0; innerIdx < ifcFaceWithVoids.InnerCoordIndices.Count; innerIdx++)
                    {
                        var innerLoopIndices = ifcFaceWithVoids.InnerCoordIndices[innerIdx];
                        var innerLoopPolygonPoints = innerLoopIndices.Select(i => GetPoint(ifcPolygonalFaceSet, i)).ToArray();
                        if (!AddBound(newFace, innerLoopIndices, innerLoopPolygonPoints, false, innerIdx + 1, ifcPolygonalFace.EntityLabel, ref geometryIsAccurate))
                        {
                            hasCreationErrors = true;
                        }
                    }
                }
            }

            // One failed loop discards the whole shell rather than returning it with faces
            // missing.
            if (hasCreationErrors)
            {
                _logger.Error("Failed to create edge curves");
                _creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToCreateEdgeOfBrepFaceError);
                return null;
            }
                

            // A null Closed attribute is treated as not closed.
            return new BimIfcShellData(ifcPolygonalFaceSet.EntityLabel, boundingBox, _faces, _vertices, _advancedEdgeMap, ifcPolygonalFaceSet.Closed != null && ifcPolygonalFaceSet.Closed.Value.Value, _precision, geometryIsAccurate, true);
        }

        /// <summary>
        /// Adds one loop to the face and reports false only for a loop with fewer than three
        /// indices. geometryIsAccurate is only ever set to false here, never back to true.
        /// </summary>
        private bool AddBound(BimIfcFace bimFace, IItemSet<IfcPositiveInteger> loopIndices, MbCartPoint3D[] loopPolygonPoints, bool isOuter, int boundId, int polygonalFaceLbl, ref bool geometryIsAccurate)
        {
            if (loopIndices.Count < 3) return false;
            var bound = new BimIfcBound
            {
                IsOuter = isOuter,
                BoundId = boundId,
                FaceId = bimFace.FaceId
            };
            bimFace.Bounds.Add(bound);

            for (var ptIdx = 0; ptIdx < loopIndices.Count; ptIdx++)
            {
                // Wraps the last point back to the first, so a four-index loop yields edges 0-1,
                // 1-2, 2-3 and 3-0.
                var nextPtIdx = (ptIdx + 1) % loopIndices.Count;
                var indexID1 = loopIndices[ptIdx];
                var indexID2 = loopIndices[nextPtIdx];
                // The raw face index is used here, not the PnIndex-resolved position, so edge and
                // vertex keys follow the face's own numbering.
                var currentEdgeId = new TwoPointsUnorientedEdgeId(Convert.ToInt32(indexID1.Value), Convert.ToInt32(indexID2.Value), TwoPointsUnorientedEdgeOwnerType.IfcPolygonalFaceSet);

                var currentEdgeIsForward = true;
                // The lookup ignores direction, so a neighbouring face that walks the same side
                // the other way finds the edge made by the first face.
                if (!_advancedEdgeMap.TryGetValue(currentEdgeId, out var bimIfcEdge))
                {
                    //Edge is null, create it now
                    var p1 = loopPolygonPoints[ptIdx];
                    var p2 = loopPolygonPoints[nextPtIdx];
                    var points = C3DHelpers.GetPointArray3D(2);
                    points.push_back(p1);
                    points.push_back(p2);
                    var edgeAsMbCurve = new MbPolyline3D(points, false).AsMbCurve3D();

                    // TryAdd keeps the first point stored under a key and ignores later
                    // duplicates.
                    _vertices.TryAdd(currentEdgeId.FirstPtKey, p1);
                    _vertices.TryAdd(currentEdgeId.SecondPtKey, p2);
                    bimIfcEdge = new BimIfcEdge(currentEdgeId, edgeAsMbCurve, currentEdgeId.FirstPtKey, currentEdgeId.SecondPtKey);

                    //This edge belongs to current face one time
                    bimIfcEdge.AttachFaceWithForwardOrientation(bimFace);
                    _advancedEdgeMap.Add(currentEdgeId, bimIfcEdge);
                }
                else
                {
                    // The stored edge keeps the point order of the face that created it, and the
                    // key comparison below decides the orientation for this face.
                    var eId = (TwoPointsUnorientedEdgeId) bimIfcEdge.EdgeDataId;
                    if (eId.FirstPtKey == currentEdgeId.FirstPtKey &&
                        eId.SecondPtKey == currentEdgeId.SecondPtKey)
                    {
                        bimIfcEdge.AttachFaceWithForwardOrientation(bimFace);
                    }
                    else if (eId.FirstPtKey == currentEdgeId.SecondPtKey &&
                             eId.FirstPtKey == currentEdgeId.SecondPtKey)
                    {
                        currentEdgeIsForward = false;
                        bimIfcEdge.AttachFaceWithBackwardOrientation(bimFace);
                    }
                    else
                    {
                        // Thrown when the stored edge has the same unordered id, but the branches
                        // above do not match its key order to this face's.
                        throw new InvalidOperationException("incorrect points");
                    }
                }

                // The flag records whether this face walks the edge in its stored direction, which
                // the shell needs to orient the faces.
                bound.OrientedEdges.Add((bimIfcEdge, currentEdgeIsForward));
                
                // Runs once per edge with the same loop points, so a non-planar loop logs and
                // records its error code once for each edge.
                if (bimFace.SurfaceData is {BaseSurface: not null} && !C3DHelpers.CheckAllPointsAreOnPlane(
                        MbPlane.CreateByNative(bimFace.SurfaceData.BaseSurface.Downcast(CstTypes.NewSurfacePlane),
                            bimFace.SurfaceData.BaseSurface), loopPolygonPoints, _precision))
                {
                    _logger.Warn($"Some points of IfcIndexedPolygonalFace's (#{polygonalFaceLbl}) face polygon are not on the plane");
                    _creationErrorDetails.Add(PilotSpecialErrorCodes.PolyLoopIsNotPlanarGeometrySourceError);
                    geometryIsAccurate = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a 1-based face index to the 3D point it names.
        /// </summary>
        private static MbCartPoint3D GetPoint(IIfcPolygonalFaceSet ifcPolygonalFaceSet, IfcPositiveInteger ifcFaceIndex)
        {
            var pointCoordinates = GetPointCoordinates(ifcPolygonalFaceSet, ifcFaceIndex);
            return new MbCartPoint3D(pointCoordinates[0], pointCoordinates[1], pointCoordinates[2]);
        }

        private static IItemSet<IfcLengthMeasure> GetPointCoordinates(IIfcPolygonalFaceSet ifcPolygonalFaceSet, IfcPositiveInteger ifcFaceIndex)
        {
            // With PnIndex, the index goes through it first: face index 3 with PnIndex [5, 2, 7]
            // gives 7, which reads CoordList[6]. Without PnIndex, 3 reads CoordList[2].
            return ifcPolygonalFaceSet.PnIndex is {} && ifcPolygonalFaceSet.PnIndex.Any()
                ? ifcPolygonalFaceSet.Coordinates.CoordList[Convert.ToInt32(ifcPolygonalFaceSet.PnIndex[Convert.ToInt32(ifcFaceIndex.Value) - 1].Value) - 1]
                : ifcPolygonalFaceSet.Coordinates.CoordList[Convert.ToInt32(ifcFaceIndex.Value) - 1];
        }
    }
}
