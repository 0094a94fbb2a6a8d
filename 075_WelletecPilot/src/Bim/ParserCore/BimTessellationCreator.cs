/*
 * Converts geometry-kernel solids, meshes and curves, and triangulated BIM meshes, into a
 * TessellationP of float vertices, parallel normals, triangles and edge line segments, then
 * flattens that into ModelMesh or SimpleBimMesh arrays. The solid and curve paths append face
 * grids and edge polylines into one TessellationP, whose IndexedCache maps each position to the
 * first index it got and whose EdgeCache collects polyline edge keys. Only after every face is
 * added does ReduceAndFillEdgesCreatedFromSolid or RestoreEdgesCreatedFromMesh rebuild triangle
 * adjacency on those shared indices, drop edges between nearly coplanar triangles and write the
 * rest to _lineSegments. ConvertBimMeshToTessellationP takes a separate route that picks edges by
 * angles already stored on the mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Xbim.Tessellator;
using Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization;
using Xbim.Ifc4.Interfaces;
using Net;
using Math = System.Math;
using Xbim.Common.Geometry;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>
    /// Holds only the precision handed to each new TessellationP; every geometry helper is static
    /// and works on the TessellationP passed in.
    /// </summary>
    public class BimTessellationCreator
    {
        /// <summary>
        /// 0.1mm
        /// </summary>
        private const double DEFAULT_PRECISION = 0.0001;

        /// <summary>
        /// Passed to the TessellationP constructors; the solid path uses a tenth of it, for example
        /// 0.00001 with the default.
        /// </summary>
        private readonly double _precision;


        public BimTessellationCreator(double precision = DEFAULT_PRECISION)
        {
            _precision = precision;
        }

        /// <summary>
        /// Writes element El(j, i) at index i * 4 + j, so the four values sharing the second
        /// argument sit next to each other; for example El(2, 3) lands at index 14 and El(3, 2) at
        /// index 11.
        /// </summary>
        public static double[] MatrixToArray(MbMatrix3D matrix)
        {
            double[] result = new double[16];
            for (uint i = 0; i < 4; i++)
                for (uint j = 0; j < 4; j++)
                    result[j + (i * 4)] = matrix.El(j, i);
            return result;
        }

        /// <summary>
        /// With parameters, sag equals TessellationTolerance and angle a tenth of it, so a
        /// tolerance of 0.01 gives sag 0.01 and angle 0.001; without them, sag 10 and angle 1 are
        /// used. Both branches use the height step type, a length of 1e+10 and a max count of 0.
        /// </summary>
        public static MbStepData TesselParamsToStepData(TessellationOptimizationParams pars = null)
        {
            var stepData = new MbStepData();
            if (pars != null)
            {
                stepData.SetSag(pars.TessellationTolerance);
                stepData.SetAngle(pars.TessellationTolerance / 10);
                stepData.SetStepType(MbeStepType.MB_STEP_TYPE_HEIGHT, true);
                stepData.SetLength(1e+10);
                stepData.SetMaxCount(0);
            }
            else
            {
                stepData.SetStepType(MbeStepType.MB_STEP_TYPE_HEIGHT, true);
                stepData.SetSag(10);
                stepData.SetAngle(1);
                stepData.SetLength(1e+10);
                stepData.SetMaxCount(0);
            }
            return stepData;
        }


        private static Point MakePoint(MbCartPoint3D iPoint)
        {
            // Narrows each double coordinate to float, so digits beyond float precision are lost.
            return new Point { _x = (float)iPoint.GetX(), _y = (float)iPoint.GetY(), _z = (float)iPoint.GetZ() };
        }

        private static Point MakePoint(MbFloatVector3D iVector)
        {
            return new Point { _x = iVector.GetX(), _y = iVector.GetY(), _z = iVector.GetZ() };
        }

        // C3D specific
        private static void AddSolidTessellation(TessellationP ioTessellation, MbSolid iSolid, bool iAddEdges, MbStepData iStepData)
        {
            for (ulong i = 0; i < iSolid.GetFacesCount(); i++)
            {
                MbFace face = iSolid.GetFace(i);
                // Passes iSkip as false, so every face of the solid is gridded.
                AddFaceTessellation(ioTessellation, face, iStepData, iAddEdges, false);
            }
        }

        private static void AddEdgeTessellation(TessellationP ioTessellation, MbEdge iEdge, MbStepData iStepData)
        {
            MbCurve3D curve = iEdge.GetCurve();
            AddCurveTessellation(ioTessellation, curve, iStepData);
        }

        private static void AddFaceTessellation(TessellationP ioTessellation, MbFace iFace, MbStepData iStepData, bool iAddEdges, bool iSkip)
        {
            // When iSkip is set nothing is added, neither the grid nor the loop edges.
            if (iSkip)
                return;

            using MbExactGrid grid = new();
            tri_face_c.CalculateGrid(iFace, iStepData, grid.GetMbGrid(), true, false, true, true);
            // Grid points are appended after any existing vertices, so indices from earlier faces
            // stay valid.
            AddGridTessellation2(ioTessellation, grid);

            // Every edge of every loop is turned into a polyline; an edge shared by two faces is
            // walked twice, but its points resolve through IndexedCache to the same indices both
            // times, so both passes give the same index pairs.
            if (iAddEdges)
            {
                for (ulong i = 0; i < iFace.GetLoopsCount(); i++)
                {
                    using MbLoop loop = iFace.GetLoop(i);
                    for (ulong j = 0, cnt = loop.GetEdgesCount(); j < cnt; j++)
                    {
                        using MbOrientedEdge oEdge = loop.GetOrientedEdge(j);
                        var e = oEdge.GetCurveEdge().GetMbEdge();
                        AddEdgeTessellation(ioTessellation, e, iStepData);
                    }
                }
            }
        }

        private static void AddGridTessellation2(TessellationP ioTessellation, MbFloatGrid iGrid)
        {
            var faceVertices = ioTessellation._faceVertices2;
            var normals = ioTessellation._normals2;
            var triangles = ioTessellation._triangles;

            // Grid triangle indices are local to the grid, so the current vertex count is added to
            // each; with 10 vertices already stored, grid triangle (0, 1, 2) becomes (10, 11, 12).
            int offset = faceVertices.Count;
            for (ulong i = 0; i < iGrid.PointsCount(); i++)
            {
                MbFloatVector3D n = new();
                MbFloatPoint3D p = new();
                iGrid.GetPoint(i, p);
                iGrid.GetNormal(i, n);
                Vec3 vVal = new(p.GetX(), p.GetY(), p.GetZ());
                Vec3 nVal = new(n.GetX(), n.GetY(), n.GetZ());
                
                // Every grid point is appended even if its position was already seen, but only the
                // first index is recorded, so the edge passes can later map a repeated boundary
                // position back to one shared index.
                if (!ioTessellation.IndexedCache.ContainsKey(vVal))
                    ioTessellation.IndexedCache[vVal] = (int)i + offset;

                faceVertices.Add(vVal);
                normals.Add(nVal);
            }

            // Triangles reference the copies just appended, not the cached first occurrences.
            for (ulong i = 0; i < iGrid.GetMbGrid().TrianglesCount(); i++)
            {
                uint i1 = 0, i2 = 0, i3 = 0;
                iGrid.GetMbGrid().GetTriangleIndex(i, ref i1, ref i2, ref i3);
                IndexedTriangle t = new();
                t._indices[0] = (int)i1 + offset;
                t._indices[1] = (int)i2 + offset;
                t._indices[2] = (int)i3 + offset;
                triangles.Add(t);
            }
        }

        private static void AddGridTessellation2(TessellationP ioTessellation, MbExactGrid iGrid)
        {
            var faceVertices = ioTessellation._faceVertices2;
            var normals = ioTessellation._normals2;
            var triangles = ioTessellation._triangles;

            // Same steps as the float-grid overload, reading double points and normals from the
            // exact grid instead.
            int offset = faceVertices.Count;
            for (ulong i = 0; i < iGrid.PointsCount(); i++)
            {
                MbVector3D n = new();
                MbCartPoint3D p = new();
                iGrid.GetPoint(i, p);
                iGrid.GetNormal(i, n);
                Vec3 vVal = new(p.GetX(), p.GetY(), p.GetZ());
                Vec3 nVal = new(n.GetX(), n.GetY(), n.GetZ());

                // Only the first index for a position is kept, as in the float-grid overload.
                if (!ioTessellation.IndexedCache.ContainsKey(vVal))
                    ioTessellation.IndexedCache[vVal] = (int)i + offset;

                faceVertices.Add(vVal);
                normals.Add(nVal);
            }

            for (ulong i = 0; i < iGrid.GetMbGrid().TrianglesCount(); i++)
            {
                uint i1 = 0, i2 = 0, i3 = 0;
                iGrid.GetMbGrid().GetTriangleIndex(i, ref i1, ref i2, ref i3);
                IndexedTriangle t = new();
                t._indices[0] = (int)i1 + offset;
                t._indices[1] = (int)i2 + offset;
                t._indices[2] = (int)i3 + offset;
                triangles.Add(t);
            }
        }

        private static void AddCurveTessellation(TessellationP ioTessellation, MbCurve3D iCurve, MbStepData iStepData)
        {
            MbExactPolygon3D polygon = new();
            iCurve.CalculatePolygon(iStepData, polygon.GetMbPolygon3D());
            AddPolygonTessellation(ioTessellation, polygon);
        }


        /// <summary>
        /// A polyline needs at least two points to form a segment, so shorter ones add nothing.
        /// </summary>
        private static void AddPolygonTessellation(TessellationP ioTessellation, MbFloatPolygon3D iPolygon)
        {
            ulong quantity = iPolygon.Count();
            if (quantity < 2)
                return;
            var faceVertices = ioTessellation._faceVertices2;
            var normals = ioTessellation._normals2;
            var lineSegments = ioTessellation.EdgeCache;

            MbFloatPoint3D p = new();

            // Unlike grids, polyline points reuse a cached index and only new positions are
            // appended, each with a placeholder normal (0, 0, 1) so the normal list stays the same
            // length as the vertex list.
            iPolygon.GetPoint(0, p);
            Vec3 vVal = new(p.GetX(), p.GetY(), p.GetZ());
            int startIdx;
            if (!ioTessellation.IndexedCache.TryGetValue(vVal, out startIdx))
            {
                startIdx = faceVertices.Count;
                ioTessellation.IndexedCache[vVal] = startIdx;
                faceVertices.Add(vVal);
                normals.Add(new Vec3(0, 0, 1));
            }

            // Each consecutive pair of points yields one segment key; points A, B, C give A-B and
            // B-C, with B's index carried over as the next start.
            for (ulong i = 1; i < quantity; i++)
            {
                iPolygon.GetPoint(i, p);
                Vec3 vVal1 = new(p.GetX(), p.GetY(), p.GetZ());
                int endIdx;
                if (!ioTessellation.IndexedCache.TryGetValue(vVal1, out endIdx))
                {
                    endIdx = faceVertices.Count;
                    ioTessellation.IndexedCache[vVal1] = endIdx;
                    faceVertices.Add(vVal1);
                    normals.Add(new Vec3(0, 0, 1));
                }

                IndexedLineSegment loc = new() { _idx0 = startIdx, _idx1 = endIdx };
                // Keys are built through IndexedLineSegment.Key, the same way the edge passes
                // build keys from triangles, so the two can be matched.
                lineSegments.Add(loc.Key);

                startIdx = endIdx;
            }
        }

        /// <summary>
        /// Same walk as the float overload, reading double points from the exact polygon.
        /// </summary>
        private static void AddPolygonTessellation(TessellationP ioTessellation, MbExactPolygon3D iPolygon)
        {
            ulong quantity = iPolygon.Count();
            if (quantity < 2)
                return;
            var faceVertices = ioTessellation._faceVertices2;
            var normals = ioTessellation._normals2;
            var lineSegments = ioTessellation.EdgeCache;

            MbCartPoint3D p = new();

            iPolygon.GetPoint(0, p);
            Vec3 vVal = new(p.GetX(), p.GetY(), p.GetZ());
            int startIdx;
            if (!ioTessellation.IndexedCache.TryGetValue(vVal, out startIdx))
            {
                startIdx = faceVertices.Count;
                ioTessellation.IndexedCache[vVal] = startIdx;
                faceVertices.Add(vVal);
                normals.Add(new Vec3(0, 0, 1));
            }

            for (ulong i = 1; i < quantity; i++)
            {
                iPolygon.GetPoint(i, p);
                Vec3 vVal1 = new(p.GetX(), p.GetY(), p.GetZ());
                int endIdx;
                if (!ioTessellation.IndexedCache.TryGetValue(vVal1, out endIdx))
                {
                    endIdx = faceVertices.Count;
                    ioTessellation.IndexedCache[vVal1] = endIdx;
                    faceVertices.Add(vVal1);
                    normals.Add(new Vec3(0, 0, 1));
                }

                IndexedLineSegment loc = new() { _idx0 = startIdx, _idx1 = endIdx };
                lineSegments.Add(loc.Key);

                startIdx = endIdx;
            }
        }

        private static void AddApexTessellation(TessellationP ioTessellation, MbFloatApex3D iApex)
        {
        }

        private static void AddApexTessellation(TessellationP ioTessellation, MbExactApex3D iApex)
        {
        }

        private static void AddMeshTessellation(TessellationP ioTessellation, MbMesh iMesh, bool iAddGrids, bool iAddPolygons, bool iAddVertices)
        {
            // One check per mesh decides whether its grids, polygons and apexes are wrapped as
            // exact or float types.
            bool isExact = iMesh.IsExact();

            // Each flag independently selects which parts of the mesh are added; the callers in
            // this class pass grids only.
            if (iAddGrids)
            {
                for (ulong i = 0; i < iMesh.GridsCount(); i++)
                {
                    using MbGrid grid = iMesh.GetGrid(i);
                    if (isExact)
                    {
                        using MbExactGrid g = MbExactGrid.CreateByNative(grid.Downcast(CstTypes.MB_EXACT_GRID), grid, false);
                        AddGridTessellation2(ioTessellation, g);
                    }
                    else
                    {
                        using MbFloatGrid g = MbFloatGrid.CreateByNative(grid.Downcast(CstTypes.MB_FLOAT_GRID), grid, false);
                        AddGridTessellation2(ioTessellation, g);
                    }
                }
            }
            if (iAddPolygons)
            {
                for (ulong i = 0; i < iMesh.PolygonsCount(); i++)
                {
                    using MbPolygon3D polygon = iMesh.GetPolygon(i);
                    if (isExact)
                    {
                        using var p = MbExactPolygon3D.CreateByNative(polygon.Downcast(CstTypes.MB_EXACT_POLYGON3D), polygon, false);
                        AddPolygonTessellation(ioTessellation, p);
                    }
                    else
                    {
                        using var p = MbFloatPolygon3D.CreateByNative(polygon.Downcast(CstTypes.MB_FLOAT_POLYGON3D), polygon, false);
                        AddPolygonTessellation(ioTessellation, p);
                    }
                }
            }
            if (iAddVertices)
            {
                for (ulong i = 0; i < iMesh.ApexesCount(); i++)
                {
                    using MbApex3D apex = iMesh.GetApex(i);
                    if (isExact)
                    {
                        using var a = MbExactApex3D.CreateByNative(apex.Downcast(CstTypes.MB_EXACT_APEX3D), apex, false);
                        AddApexTessellation(ioTessellation, a);
                    }
                    else
                    {
                        using var a = MbFloatApex3D.CreateByNative(apex.Downcast(CstTypes.MB_FLOAT_APEX3D), apex, false);
                        AddApexTessellation(ioTessellation, a);
                    }
                }
            }
        }

        /// <summary>
        /// Converts C3D BimTessellation that uses vertices with double coordinates into TessellationP that uses vertices with float coordinates.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="tessellationOptimizationParams"></param>
        /// <returns>Converted tessellation</returns>
        public TessellationP ConvertBimMeshToTessellationP(BimTriangulatedMesh mesh, TessellationOptimizationParams tessellationOptimizationParams)
        {
            
            TessellationP tess = new(_precision);
            int currentIdx = 0;

            HashSet<(int start, int end)> cachedEdges = new();
            // The threshold in degrees is at least 1; with the simplifier disabled it is 1, with
            // AcuteAngle 30 it is 30, and with AcuteAngle 0.5 it is still 1.
            double angle = Math.Max(tessellationOptimizationParams.EdgesSimplifierEnabled ? tessellationOptimizationParams.AcuteAngle : 0, 1);

            // cachedEdges lives across all faces, so each edge key is drawn at most once in the
            // whole mesh, while the vertex map below is per face.
            foreach (var face in mesh.Faces)
            {
                // Vertices are remapped per face, so a mesh vertex shared by two faces is stored
                // once in each, each copy keeping the normal of the first edge that reached it in
                // that face.
                Dictionary<int, int> cachedVertices = new();
                List<Tuple<int, int>> edgesForRendering = new();
                
                foreach (var triangle in face.Value)
                {
                    // Each triangle edge contributes its end vertex, so a triangle's three edges
                    // emit its three indices in order.
                    foreach (BimTriangleEdge edge in triangle)
                    {
                        if (cachedVertices.ContainsKey(edge.EndVertexIndex))
                        {
                            tess._indicies.Add(cachedVertices[edge.EndVertexIndex]);

                            // An edge is drawn when its stored angle exceeds the threshold or it
                            // has no adjacent edge, i.e. lies on a boundary; with a threshold of
                            // 20, an edge at 35 degrees is drawn and one at 10 is not.
                            if (!cachedEdges.Contains(edge.Key) && (Math.Abs(edge.AngleDeg) > angle || edge.AdjacentEdge == null))
                            {
                                edgesForRendering.Add(new Tuple<int, int>(edge.StartVertexIndex, edge.EndVertexIndex));
                                cachedEdges.Add(edge.Key);
                            }
                        }
                        else
                        {
                            ContourVertex v = mesh._vertices[edge.EndVertexIndex];
                            var coord = v.Position;
                            tess._faceVertices2.Add(
                                new Vec3 { X = (float)coord.X, Y = (float)coord.Y, Z = (float)coord.Z });
                            tess._normals2.Add(new Vec3
                            {
                                X = (float)edge.Normal.X, Y = (float)edge.Normal.Y, Z = (float)edge.Normal.Z
                            });
                            // currentIdx always equals the number of vertices added so far, so it
                            // is the index of the vertex just appended.
                            cachedVertices[edge.EndVertexIndex] = currentIdx;
                            tess._indicies.Add(currentIdx);

                            // На еще не встреченных ребрах добавляем vertexIndex-ы в список для построения линий
                            if (!cachedEdges.Contains(edge.Key))
                            {
                                if (Math.Abs(edge.AngleDeg) > angle || edge.AdjacentEdge == null)
                                {
                                    edgesForRendering.Add(new Tuple<int, int>(edge.StartVertexIndex,
                                        edge.EndVertexIndex));
                                    cachedEdges.Add(edge.Key);
                                }
                            }

                            currentIdx++;
                        }
                    }
                }

                // Mapping to local indices waits until the whole face is read because an edge's
                // start vertex may only be added later; in a triangle's first edge the start is
                // the end of its third edge.
                foreach (var edge in edgesForRendering)
                {
                    tess._lineSegments.Add(new IndexedLineSegment()
                        { _idx0 = cachedVertices[edge.Item1], _idx1 = cachedVertices[edge.Item2] });
                }
            }

            return tess;
        }

        /// <summary>
        /// Triangulate solid to TessellationP using grid generation and edge calculation for each face of a solid. Apply edge simplification using TessellationOptimizationParams and avoid edge calculation for non-relevant IFC types.
        /// </summary>
        /// <param name="solid"></param>
        /// <param name="pars"></param>
        /// <param name="needToSimplifyEdges"></param>
        /// <returns>Created tessellation</returns>
        public TessellationP CreateTessellationFromSolid(MbSolid solid, TessellationOptimizationParams pars, bool needToSimplifyEdges)
        {
            // Uses a tenth of the configured precision, so with the default 0.0001 the solid is
            // cached at 0.00001.
            TessellationP tess = new TessellationP(_precision / 10);
            var count = solid.GetFacesCount();

            for (ulong i = 0; i < count; ++i)
            {
                using var face = solid.GetFace(i);
                // Step data is rebuilt from the parameters for each face; faces are added with
                // their edges before any edge reduction runs.
                AddFaceTessellation(tess, face, TesselParamsToStepData(pars), true, false);
            }

            // Must run after all faces are in, because it relies on IndexedCache covering every
            // face's points.
            ReduceAndFillEdgesCreatedFromSolid(tess, pars, needToSimplifyEdges);

            return tess;
        }

        /// <summary>
        /// Triangulate mesh to TessellationP using its grids and restore its edges.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="tessellationOptimizationParams"></param>
        /// <returns>Created tessellation</returns>
        public TessellationP CreateTessellationFromMesh(MbMesh mesh, TessellationOptimizationParams tessellationOptimizationParams)
        {
            var tess = new TessellationP(_precision);

            // Adds grids only, so no polylines are put into EdgeCache by this call.
            AddMeshTessellation(tess, mesh, true, false, false);

            RestoreEdgesCreatedFromMesh(tess, tessellationOptimizationParams);

            return tess;
        }

        /// <summary>
        /// Tessellate given C3D curve into TessellationP.
        /// Apply edge simplification using TessellationOptimizationParams.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="tessellationOptimizationParams"></param>
        /// <returns>Created tessellation</returns>
        public TessellationP CreateTessellationFromCurve(MbCurve3D curve, TessellationOptimizationParams tessellationOptimizationParams)
        {
            var tess = new TessellationP(_precision);

            // Produces vertices and an EdgeCache but no triangles, so the reduction below finds no
            // triangle pairs and every polyline segment becomes a line segment.
            AddCurveTessellation(tess, curve, TesselParamsToStepData(tessellationOptimizationParams));

            ReduceAndFillEdgesCreatedFromSolid(tess, tessellationOptimizationParams, true);

            return tess;
        }

        public ModelMesh CreateModelMesh2(TessellationP tess)
        {
            var mm = new ModelMesh();

            mm.Vertices = new float[tess._faceVertices2.Count * 3];
            mm.Normals = new float[tess._faceVertices2.Count * 3];
            // When there are no triangles, indices come from _indicies, which
            // ConvertBimMeshToTessellationP fills; two triangles give six indices.
            mm.Indices = tess._triangles.Any() ? new uint[tess._triangles.Count * 3] : tess._indicies.Select(x => (uint)x).ToArray();

            for (var i = 0; i < tess._faceVertices2.Count; i++)
            {
                mm.Vertices[i * 3] = (float)tess._faceVertices2[i].X;
                mm.Vertices[i * 3 + 1] = (float)tess._faceVertices2[i].Y;
                mm.Vertices[i * 3 + 2] = (float)tess._faceVertices2[i].Z;
            }

            // Triangle indices refer to the appended per-grid copies, whose positions match the
            // cached vertices used by the edge segments.
            for (var i = 0; i < tess._triangles.Count; i++)
            {
                mm.Indices[i * 3] = (uint)tess._triangles[i]._idx0;
                mm.Indices[i * 3 + 1] = (uint)tess._triangles[i]._idx1;
                mm.Indices[i * 3 + 2] = (uint)tess._triangles[i]._idx2;
            }

            // Every adder in this class appends one normal per vertex, which keeps this loop
            // within the array sized by the vertex count.
            for (var i = 0; i < tess._normals2.Count; i++)
            {
                mm.Normals[i * 3] = (float)tess._normals2[i].X;
                mm.Normals[i * 3 + 1] = (float)tess._normals2[i].Y;
                mm.Normals[i * 3 + 2] = (float)tess._normals2[i].Z;
            }

            // Two entries per segment, so three segments give six edge indices.
            mm.EdgeIndices = new uint[tess._lineSegments.Count * 2];
            for (var i = 0; i < tess._lineSegments.Count; i++)
            {
                mm.EdgeIndices[i * 2] = (uint)tess._lineSegments[i]._idx0;
                mm.EdgeIndices[i * 2 + 1] = (uint)tess._lineSegments[i]._idx1;
            }

            return mm;
        }

        public SimpleBimMesh CreateSimpleMeshFromC3DMesh(MbMesh mesh)
        {
            var tessellation = new TessellationP(_precision);
            // Only grids are added and only positions and triangles are copied out; normals and
            // edges are not carried over.
            AddMeshTessellation(tessellation, mesh, true, false, false);
            var vertices = new List<double>(tessellation._faceVertices2.Count * 3);
            var triangles = new List<uint>(tessellation._triangles.Count * 3);

            foreach (var v in tessellation._faceVertices2)
            {
                vertices.Add(v.X);
                vertices.Add(v.Y);
                vertices.Add(v.Z);
            }

            foreach (var i in tessellation._triangles)
            {
                triangles.Add((uint)i._idx0);
                triangles.Add((uint)i._idx1);
                triangles.Add((uint)i._idx2);
            }

            return new SimpleBimMesh(vertices.ToArray(), triangles.ToArray());
        }

        public static void ReduceAndFillEdgesCreatedFromSolid(TessellationP tess, TessellationOptimizationParams tessellationOptimizationParams, bool simplifyEdgesForType)
        {
            // Threshold in degrees is at least 0.1; AcuteAngle is used only when both
            // simplifyEdgesForType and the simplifier flag are true, otherwise 0.1 is used.
            var angle = Math.Max(simplifyEdgesForType && tessellationOptimizationParams.EdgesSimplifierEnabled ? tessellationOptimizationParams.AcuteAngle : 0.1, 0.1);

            Dictionary<(int start, int end), HashSet<IndexedTriangle>> triangleEdges = new();

            for (var i = 0; i < tess._triangles.Count; i++)
            {
                var current = tess._faceVertices2[tess._triangles[i]._idx0];
                var next = tess._faceVertices2[tess._triangles[i]._idx1];
                var last = tess._faceVertices2[tess._triangles[i]._idx2];

                // Each corner is mapped through IndexedCache to the first index of its position,
                // so triangles from neighbouring face grids share indices along their common
                // boundary and can be paired.
                var t = new IndexedTriangle() { _indices = new[] { tess.IndexedCache[current], tess.IndexedCache[next], tess.IndexedCache[last] } };

                // Each of the three directed edges files the triangle under that edge's key.
                RestoreTriangleEdge(t._idx0, t._idx1, t, triangleEdges);
                RestoreTriangleEdge(t._idx1, t._idx2, t, triangleEdges);
                RestoreTriangleEdge(t._idx2, t._idx0, t, triangleEdges);
            }

            foreach (var et in triangleEdges)
            {
                // Only polyline edges with exactly two neighbouring triangles are considered;
                // edges with one or three or more triangles are kept.
                if (et.Value.Count == 2 && tess.EdgeCache.Contains(et.Key))
                {
                    var tri = et.Value.ToList();
                    var n1 = GetNormal(tess, tri[0]);
                    var n2 = GetNormal(tess, tri[1]);
                    // The angle is rounded to whole degrees first, so 0.4 becomes 0 and falls
                    // below the minimum threshold of 0.1.
                    var an = Math.Round(GetAngle(n1, n2));
                    // The edge is dropped when the rounded angle is at or below the threshold or
                    // above 179.5; with threshold 20, neighbours 15 degrees apart lose their edge
                    // while 45 degrees keeps it.
                    if (an < angle || Math.Abs(an - angle) < double.Epsilon || an > 179.5)
                    {
                        tess.EdgeCache.Remove(et.Key);
                    }
                }
            }

            // Whatever polyline edges remain, including those no triangle pair matched, become
            // line segments.
            foreach (var edge in tess.EdgeCache)
            {
                tess._lineSegments.Add(new IndexedLineSegment() {_idx0 = edge.start, _idx1 = edge.end});
            }
        }

        public static void RestoreEdgesCreatedFromMesh(TessellationP tess, TessellationOptimizationParams tessellationOptimizationParams)
        {
            // Threshold in degrees is at least 0.5; it becomes AcuteAngle only when the simplifier
            // is enabled and AcuteAngle is larger.
            var angle = Math.Max(tessellationOptimizationParams.EdgesSimplifierEnabled ? tessellationOptimizationParams.AcuteAngle : 0.5, 0.5);

            Dictionary<(int start, int end), HashSet<IndexedTriangle>> triangleEdges = new();

            for (var i = 0; i < tess._triangles.Count; i++)
            {
                var current = tess._faceVertices2[tess._triangles[i]._idx0];
                var next = tess._faceVertices2[tess._triangles[i]._idx1];
                var last = tess._faceVertices2[tess._triangles[i]._idx2];

                // Remapping through IndexedCache merges duplicated grid points, so triangles from
                // different grids meeting at the same positions are paired on one edge key.
                var t = new IndexedTriangle() {_indices = new[] {tess.IndexedCache[current], tess.IndexedCache[next], tess.IndexedCache[last]}};

                RestoreTriangleEdge(t._idx0, t._idx1, t, triangleEdges);
                RestoreTriangleEdge(t._idx1, t._idx2, t, triangleEdges);
                RestoreTriangleEdge(t._idx2, t._idx0, t, triangleEdges);
            }

            foreach (var te in triangleEdges)
            {
                // An edge used by a single triangle is an open boundary and is always drawn.
                if (te.Value.Count == 1)
                {
                    tess._lineSegments.Add(new IndexedLineSegment { _idx0 = te.Key.start, _idx1 = te.Key.end });
                }
                else if (te.Value.Count == 2)
                {
                    var tri = te.Value.ToList();
                    var n1 = GetNormal(tess, tri[0]);
                    var n2 = GetNormal(tess, tri[1]);
                    var an = Math.Round(GetAngle(n1, n2));
                    // A shared edge is drawn when the rounded angle exceeds the threshold but is
                    // under 180; with threshold 30, 45 degrees is drawn while 180, a folded-back
                    // pair, is not.
                    if (an > angle && an < 180)
                        tess._lineSegments.Add(new IndexedLineSegment { _idx0 = te.Key.start, _idx1 = te.Key.end });
                    else
                    {
                        // Edges judged flat are also removed from EdgeCache so the final loop does
                        // not add them back.
                        if (tess.EdgeCache.Contains(te.Key))
                        {
                            tess.EdgeCache.Remove(te.Key);
                        }
                    }
                }
            }

            // Remaining EdgeCache entries are added after the adjacency-based segments.
            foreach (var edge in tess.EdgeCache)
                tess._lineSegments.Add(new IndexedLineSegment { _idx0 = edge.start, _idx1 = edge.end });
        }


        /// <summary>
        /// Groups triangles by edge key; a triangle is added at most once per key because the value
        /// is a set.
        /// </summary>
        private static void RestoreTriangleEdge(int start, int end, IndexedTriangle triangle, Dictionary<(int start, int end), HashSet<IndexedTriangle>> cache)
        {
            var triangleEdge = new IndexedLineSegment() { _idx0 = start, _idx1 = end };
            if (!cache.TryGetValue(triangleEdge.Key, out var edges))
            {
                cache[triangleEdge.Key] = new HashSet<IndexedTriangle>();
                edges = cache[triangleEdge.Key];
            }

            edges.Add(triangle);
        }

        /// <summary>
        /// Computes the cross product of (v1 - v0) and (v2 - v0), so the direction follows the
        /// vertex winding; corners (0,0,0), (1,0,0), (0,1,0) give (0,0,1).
        /// </summary>
        public static Vec3 GetNormal(TessellationP tess, IndexedTriangle triangle)
        {
            var v01 = tess._faceVertices2[triangle._idx0];
            var v02 = tess._faceVertices2[triangle._idx1];
            var v03 = tess._faceVertices2[triangle._idx2];

            Vec3 normal = new Vec3(
                (v02.Y - v01.Y) * (v03.Z - v01.Z) - (v02.Z - v01.Z) * (v03.Y - v01.Y),
                (v02.Z - v01.Z) * (v03.X - v01.X) - (v02.X - v01.X) * (v03.Z - v01.Z),
                (v02.X - v01.X) * (v03.Y - v01.Y) - (v02.Y - v01.Y) * (v03.X - v01.X)
            );
            Vec3.Normalize(ref normal);
            return normal;
        }

        /// <summary>
        /// Converts the radian angle between the normals to degrees; perpendicular normals give 90,
        /// opposite normals 180.
        /// </summary>
        public static double GetAngle(Vec3 n1, Vec3 n2)
        {
            var angle = Vec3.Angle(ref n1, ref n2);
            return angle * 180.0 / Math.PI;
        }

        /// <summary>
        /// True only for the seven listed IFC face-set and surface-model interfaces; any other
        /// representation, null included, gives false.
        /// </summary>
        public static bool IsIfcTypeSutableForEdgeSimplification(IIfcRepresentationItem representation)
        {
            return representation is IIfcTriangulatedFaceSet ||
                   representation is IIfcPolygonalFaceSet ||
                   representation is IIfcFaceBasedSurfaceModel ||
                   representation is IIfcShellBasedSurfaceModel ||
                   representation is IIfcConnectedFaceSet ||
                   representation is IIfcTessellatedFaceSet ||
                   representation is IIfcFacetedBrep;
        }
    }
}
