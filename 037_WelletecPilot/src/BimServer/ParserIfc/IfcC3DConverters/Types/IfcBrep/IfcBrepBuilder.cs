/*
 * Builds a C3D solid from IFC face-surface geometry. Callers feed faces through AddFace, which
 * registers each face's surface, bounds, oriented edges, edge curves and vertices in lists;
 * entries are deduplicated by IFC EntityLabel, edges and faces refer to each other by list index,
 * and uint.MaxValue marks anything absent or unconvertible. BuildSolid then runs CreateEdgeCurves
 * to turn each edge's 3D curve into a surface intersection curve with parameter curves on its left
 * and right faces, and assembles each face from loops of those edges. On periodic surfaces, loops
 * are shifted by whole periods so consecutive parameter curves meet, and pole edges are inserted
 * where a loop passes through a surface pole. A face's sense is flipped when its first loop's
 * polygon area is negative, and the shell is marked closed only when every face was built and
 * every edge has faces on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Net;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.ProductExtension;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    /// <summary>
    /// Instances accumulate state across AddFace calls. BuildSolid reads that state and also writes
    /// back into it, filling edge values in _apEdges and storing flipped face senses in _aFaces, so
    /// all registration has to happen before BuildSolid is called.
    /// </summary>
    internal class IfcBrepBuilder
    {
        // класс для добавления вершин
        protected class VertexPair
        {
            /// <summary>
            /// Key holds the IFC EntityLabel, which AddVertex matches so that it returns an
            /// existing index instead of converting the point again.
            /// </summary>
            public int Key;
            public MbVertex Value;

            public VertexPair(int key, MbVertex value)
            {
                Key = key;
                Value = value;
            }
        }

        // класс для добавления ребер
        protected class EdgePair
        {
            public int Key;
            public MbCurveEdge Value;

            public EdgePair(int key, MbCurveEdge value)
            {
                Key = key;
                Value = value;
            }
        }

        // класс для добавления поверхностей
        private class SurfacePair
        {
            public int Key;
            public MbSurface Value;

            public SurfacePair(int key, MbSurface value)
            {
                Key = key;
                Value = value;
            }
        }

        // класс для добавления кривых
        private class CurvePair
        {
            public int Key;
            public MbCurve3D Value;

            public CurvePair(int key, MbCurve3D value)
            {
                Key = key;
                Value = value;
            }
        }

        // списки вершин, ребер, поверхностей, кривых и граней
        protected List<VertexPair> _apVertices = new List<VertexPair>();
        /// <summary>
        /// _apEdges and _aEdges are parallel lists: AddCurveEdge appends to both at the same index.
        /// _aEdges holds the topology and _apEdges the built MbCurveEdge, which stays null until
        /// CreateEdgeCurves produces it and stays null for any edge it skips.
        /// </summary>
        protected List<EdgePair> _apEdges = new List<EdgePair>();
        protected List<edge_t> _aEdges = new List<edge_t>();
        /// <summary>
        /// Face and edge records store indices into _apSurfaces and _apCurves, so these lists are
        /// only appended to, never reordered or shrunk.
        /// </summary>
        private List<SurfacePair> _apSurfaces = new List<SurfacePair>();
        private List<CurvePair> _apCurves = new List<CurvePair>();
        private List<face_t> _aFaces = new List<face_t>();

        /// <summary>
        /// Topology record of one edge. curveIdx indexes _apCurves, startIdx and endIdx index
        /// _apVertices, and leftIdx and rightIdx index _aFaces; uint.MaxValue in any of them means
        /// absent. The face that used the edge with orientation true is stored in leftIdx, the one
        /// with orientation false in rightIdx.
        /// </summary>
        protected struct edge_t
        {
            public uint curveIdx;
            public uint startIdx;
            public uint endIdx;
            public uint leftIdx;
            public uint rightIdx;
            /// <summary>
            /// The IFC edge SameSense; CreateEdgeCurves inverts the curve when it is false, so the
            /// curve runs from the start vertex to the end vertex.
            /// </summary>
            public bool sameSense;
            /// <summary>
            /// Edges with polus set are skipped by CreateEdgeCurves; AddCurveEdge sets it to false.
            /// </summary>
            public bool polus;
        }

        private struct face_t
        {
            /// <summary>
            /// uint.MaxValue when the IFC surface could not be converted; BuildSolid skips such
            /// faces, and CreateEdgeCurves treats them as a missing side of an edge.
            /// </summary>
            public uint surfIdx;
            public List<loop_t> loops;
            public bool sameSense;
        }
        private struct loop_t
        {
            /// <summary>
            /// Each pair holds an index into _apEdges/_aEdges, or uint.MaxValue for a bound edge
            /// that is not an IIfcEdgeCurve, together with the IFC orientation flag used for the
            /// MbOrientedEdge.
            /// </summary>
            public List<KeyValuePair<uint, bool>> edges;
            public bool sameSense;
            public bool isOuter;
        }

        /// <summary>
        /// Returns true exactly when p equals q: (false, false) and (true, true) give true, while
        /// (false, true) and (true, false) give false.
        /// </summary>
        private bool NotXOR(bool p, bool q)
        {
            return (p == false || q != false) && !(p == false && q != false);
        }
        /// <summary>
        /// Registers one IFC face. It converts or reuses the face's surface, then registers each
        /// bound's edges, passing the index this face will receive so that each edge can record
        /// which face lies on each side.
        /// </summary>
        public void AddFace(IIfcFaceSurface iFace)
        {
            var face = new face_t();

            // добавляем Surface в список
            face.surfIdx = AddSurface(iFace.FaceSurface);

            // Becomes the MbFace sense in BuildSolid, unless CheckFaceSense rejects it and the
            // flag is flipped there.
            face.sameSense = (bool) iFace.SameSense;

            face.loops = new List<loop_t>();

            // The face is appended only after its loops are built, so the current count is the
            // index it will get, and edges store that index as leftIdx or rightIdx. With 3 faces
            // already registered, this face's edges record 3.
            uint nfacesIdx = (uint)_aFaces.Count;
            // добавляем границы (Loop) в список (и связанные с ними ребра и т.д.)
            if (!iFace.Bounds.Any())
                return;

            foreach (var bound in iFace.Bounds)
                face.loops.Add(AddLoop(bound, nfacesIdx, bound is IIfcFaceOuterBound));

            _aFaces.Add(face);
        }

        /// <summary>
        /// Inserts a degenerate edge wherever the loop passes through a surface pole. For each edge
        /// it checks that the end of this edge and the start of the next edge, read from their
        /// parameter curves, both lie on a pole, and that the two edges share that vertex. The new
        /// edge follows the parameter-space segment between the two pole points, while in 3D it
        /// starts and ends at the same vertex.
        /// </summary>
        private static void AddPoleToLoop(MbLoop loop, MbSurface surface, bool faceSense)
        {
            if (!surface.GetPoleUMin() && !surface.GetPoleUMax() && !surface.GetPoleVMin() && !surface.GetPoleVMax())
                return;//without poles

            // GetEdgesCount is read again on each pass because inserted pole edges lengthen the
            // loop. The index below wraps, so the last edge is paired with the first.
            for (ulong i = 0; i < loop.GetEdgesCount(); ++i)
            {
                //find edges with polus
                bool found = true;
                var points = new MbCartPoint[2];
                var polusCand = new MbVertex[2];

                // j = 0 examines edge i and j = 1 the next edge. The non-short-circuit & in the
                // condition still ends the loop as soon as a point is found not to be a pole.
                for (var j = 0; j < 2 & found; j++)
                {
                    ulong curNum = i + (ulong)j;
                    curNum %= loop.GetEdgesCount();

                    var oEdge = loop.GetOrientedEdge(curNum);
                    var edge = oEdge.GetCurveEdge();
                    var ic = edge.SetIntersectionCurve();
                    // An edge's intersection curve holds one parameter curve per adjacent surface.
                    // Forward orientation picks curve one and reversed orientation curve two, the
                    // same choice the other loop helpers make.
                    MbCurve cv = oEdge.GetOrientation() ? ic.SetCurveOneCurve() : ic.SetCurveTwoCurve();
                    bool orient = !oEdge.GetOrientation();
                    int sense = edge.GetMbEdge().IsSameSense() ? 0 : 1;
                    // mix is true when exactly one of "orientation reversed" and "edge sense
                    // reversed" holds, meaning the parameter curve runs against the loop
                    // direction.
                    bool mix = (orient ^ (sense != 0));
                    uint rev = 1 - (uint)j;
                    // Limit point 1 is the curve start and 2 its end. For j = 0, rev = 1, which
                    // gives point 2 when mix is false and point 1 when it is true, so the end of
                    // edge i along the loop; for j = 1, rev = 0, which gives the start of the next
                    // edge.
                    points[j] = cv.GetLimitPoint((long)( 1 + ((rev + (mix ? 1 : 0)) % 2)));
                    found &= surface.IsPole(points[j]);
                    // The candidates are the end vertex of edge i and the begin vertex of the next
                    // edge; a pole edge is inserted only when both are the same vertex object.
                    polusCand[j] = rev == 0 ? oEdge.GetBegVertex() : oEdge.GetEndVertex();
                }

                if (found && polusCand[0] != null && polusCand[1] != null && polusCand[0] == polusCand[1])
                {
                    // The two pole points differ in parameter space but map to one 3D point, so
                    // the segment between them is what closes the loop in parameter space.
                    var polus = new MbLineSegment(points[0], points[1]);

                    var params1 = new MbeCurveBuildType();
                    // The same surface and the same segment are passed for both sides, so the
                    // curve lies entirely in the pole.
                    var curve = new MbSurfaceIntersectionCurve(surface, polus.GetMbCurve(), surface,
                        polus.GetMbCurve(), params1, false, false, null);

                    var polusEdge = new MbOrientedEdge(
                        new MbCurveEdge(polusCand[0], polusCand[0], curve, true), true);

                    // The new edge goes after edge i, and i is advanced so the new edge is not
                    // tested itself and the scan resumes with the former next edge.
                    loop.AddEdgeAfter(polusEdge, i);
                    ++i;
                }
            }
        }

        // возвращает признак коррекции контура
        private static bool FixFaceLoopParamCurves_dir(MbLoop loop, MbSurface surface, bool faceSense, uint startIdx, int trDir, ref uint nChecked)
        {
            // Walks the loop from startIdx one edge at a time in direction trDir (1 or -1). It
            // compares the trailing point of each edge's parameter curve with the leading point of
            // the previous edge, and when the two differ by one full period in u or v, it moves
            // the curve by that period so they meet. The walk ends after an edge whose leading
            // point is a pole. nChecked counts the comparisons made and accumulates through the
            // ref argument.
            bool bModified = false; // выходной результат

            // Bit 0 of Periodicity flags u and bit 1 flags v.
            bool bPeriodicU = (surface.Periodicity() & 1UL) != 0;  // периодична по u
            bool bPeriodicV = (surface.Periodicity() & 2UL) != 0;  // периодична по v
            var polus = new MbCartPoint();
            var c = loop.GetEdgesCount();
            for (ulong k = 0; k < c; ++k)
            {
                // Adding c after the remainder keeps the index non-negative when walking
                // backwards: with c = 4, startIdx = 1, trDir = -1 and k = 3, (1 - 3) % 4 = -2, and
                // adding 4 gives 2.
                ulong curNum = (ulong)(((long)startIdx + ((long)trDir * (long)k)) % (long)c + (long)c);
                curNum %= c;

                var oEdge = loop.GetOrientedEdge(curNum);
                var edge = oEdge.GetCurveEdge();
                var ic = edge.SetIntersectionCurve();
                MbCurve cv = oEdge.GetOrientation() ? ic.SetCurveOneCurve() : ic.SetCurveTwoCurve();
                bool orient = !oEdge.GetOrientation();
                int sense = edge.GetMbEdge().IsSameSense() ? 0 : 1;
                bool mix = (orient ^ (sense != 0));
                // gFitst is 1 and gSecond is 0. Walking forwards, the edge's end is the leading
                // point and its start the trailing one; walking backwards the roles swap. Each is
                // then corrected by mix, as in AddPoleToLoop.
                int gFitst = (1);
                int gSecond = ((1 + 1) % 2);
                int iForward = (trDir == 1) ? gFitst : gSecond;
                int iBackward = (trDir == 1) ? gSecond : gFitst;

                // The first edge has no predecessor in the walk, so it only sets the reference
                // point.
                if (k > 0)
                {
                    ++nChecked;

                    var cP0 = cv.GetLimitPoint((long)(1 + ((iBackward + (mix ? 1 : 0)) % 2)));
                    double dist = cP0.DistanceToPoint(polus);
                    double tol = 1e-4;
                    // Points closer than 1e-4 already meet. Otherwise a coordinate is shifted only
                    // when its gap equals one period within the tolerance: with a u period of
                    // 6.2832, a previous end at u = 6.2832 and a start at u = 0 give a gap of one
                    // period, and the curve moves by +6.2832 in x.
                    if (dist > tol)
                    {
                        var vect = new MbVector(); // вектор для сдвига кривой
                        if (bPeriodicU && System.Math.Abs(System.Math.Abs(cP0.GetX() - polus.GetX()) - surface.GetUPeriod()) < tol)
                            vect.SetX(polus.GetX() - cP0.GetX());
                        if (bPeriodicV && System.Math.Abs(System.Math.Abs(cP0.GetY() - polus.GetY()) - surface.GetVPeriod()) < tol)
                            vect.SetY(polus.GetY() - cP0.GetY());
                        if (!vect.IsDegenerate(1e-10))
                        {
                            // Moves the parameter curve by the computed vector and marks the loop
                            // as modified.
                            cv.GetMbPlaneItem().Move(vect, null, null);
                            bModified = true;
                        }
                    }
                }
                // This edge's leading point becomes the reference for the next edge; if it lies on
                // a pole, the walk ends here.
                var cP = cv.GetLimitPoint((long)(1 + ((iForward + (mix ? 1 : 0)) % 2)));
                polus = cP;
                if (surface.IsPole(polus))
                    break;
            }

            return bModified;
        }


        // возвращает признак коррекции контура
        private static bool FixFaceLoopParamCurves(MbLoop loop, MbSurface surface, bool faceSense)
        {
            if (surface.Periodicity() == 0) // Если поверхность не периодическая, то коррекция контура не нужна
                return false;

            bool bModified = false; // выходной результат

            // ищем ребро, не касающееся полюса
            var c = loop.GetEdgesCount();
            // Takes the first edge whose curve's limit point 1 is not a pole as the start of the
            // walks. If every edge starts on a pole, u ends equal to c and the loop is left
            // unchanged.
            ulong u = 0;
            for (; u < c; ++u)
            {
                var oEdge = loop.GetOrientedEdge(u);
                var edge = oEdge.GetCurveEdge();
                var ic = edge.SetIntersectionCurve();
                MbCurve cv = oEdge.GetOrientation() ? ic.SetCurveOneCurve() : ic.SetCurveTwoCurve();
                // Пробег по краям ребра
                bool foundpole = false;
                for (int i = 1; i < 2; ++i)
                {
                    var edges = cv.GetLimitPoint(i);
                    if (surface.IsPole(edges))
                        foundpole = true;
                }
                if (!foundpole) break;
            }

            if (u < c)
            {
                // обходим контур в положительном направлении от u
                uint start = Convert.ToUInt32(u);
                uint nChecked = 0;
                bModified |= FixFaceLoopParamCurves_dir(loop, surface, faceSense, start, 1/* в положительном */, ref nChecked);

                // обходим контур в отрицательном направлении от point
                if (nChecked < (long)c - 1)
                    bModified |= FixFaceLoopParamCurves_dir(loop, surface, faceSense, start, -1/* в отрицательном */, ref nChecked);
            }

            return bModified;
        }

        /// <summary>
        /// Returns each edge's parameter curve on this face, inverted through InverseDuplicate when
        /// orientation, edge sense and face sense together say it runs the other way. For example,
        /// orientation true, edge sameSense true and faceSense false give mix true, so that curve
        /// is inverted. The list then follows the loop direction as the face sees it.
        /// </summary>
        private static List<MbCurve> GetLoopCurves(MbLoop loop, bool faceSense)
        {
            var result = new List<MbCurve>();
            for (ulong i = 0; i < loop.GetEdgesCount(); ++i)
            {
                var oEdge = loop.GetOrientedEdge(i);
                var edge = oEdge.GetCurveEdge();
                var ic = edge.SetIntersectionCurve();
                MbCurve cv = oEdge.GetOrientation() ? ic.SetCurveOneCurve() : ic.SetCurveTwoCurve();
                bool orient = !oEdge.GetOrientation();
                int sense = edge.GetMbEdge().IsSameSense() ? 0 : 1;
                int f = faceSense ? 0 : 1;
                bool mix = ((orient ^ (sense != 0)) ^ (f != 0));
                if (mix)
                    cv = cv.InverseDuplicate();
                result.Add(cv);
            }
            return result;
        }

        /// <summary>
        /// Tests whether the curves chain end to start. It returns 1 if each curve's start equals
        /// the tracked point, which begins at the first curve's end and then follows the end of
        /// each matched curve. Otherwise it returns -1 if the same chaining holds with start and
        /// end swapped, and 0 if neither holds. calculatePolygon uses the result to choose the
        /// order of the pieces.
        /// </summary>
        int isTowardOfPolygon(List<MbCurve> curves)
        {
            var startCurve = curves.First();
            int result = 1;
            var pathStart = new MbCartPoint();
            startCurve.GetEndPoint(pathStart);
            int i1 = 0;
            foreach (var curve in curves)
            {
                var vz = new MbCartPoint();
                curve.GetStartPoint(vz);
                if (vz != pathStart)
                {
                    result = 0;
                    break;
                }
                else
                    curve.GetEndPoint(pathStart);
                i1++;
                if (i1 >= curves.Count)
                    break;
            }
            if (result == 1)
                return result;
            result = -1;
            startCurve.GetStartPoint(pathStart);
            int i2 = 0;
            foreach (var curve in curves)
            {
                var b = new MbCartPoint();
                curve.GetEndPoint(b);
                if (b != pathStart)
                {
                    result = 0;
                    break;
                }
                else
                    curve.GetStartPoint(pathStart);
                i2++;
                if (i2 >= curves.Count)
                    break;
            }
            return result;
        }


        /// <summary>
        /// Polygonizes each curve with the given sag and joins the pieces into one polygon. When
        /// isTowardOfPolygon returns -1, the pieces are taken in reverse order; otherwise they keep
        /// the given order.
        /// </summary>
        private MbPolygon calculatePolygon(List<MbCurve> curves, double sag = 0.1)
        {
            int i = 0;
            int toward = isTowardOfPolygon(curves);
            List<MbPolygon> polygons = new List<MbPolygon>();
            foreach (var curve in curves)
            {
                var w = new MbPolygon();
                curve.CalculatePolygon(sag, w);
                if (toward >= 0)
                    polygons.Add(w);
                else
                    polygons.Insert(0, w);
                i++;
                if (i >= curves.Count)
                    break;
            }
            MbPolygon final = new MbPolygon();
            // Before each piece is appended, the last point collected so far is dropped if it
            // equals the piece's first point, so shared joints appear once. The final call drops
            // the closing point when it repeats the first. Pieces A-B, B-C and C-A give A, B, C.
            foreach (var p in polygons)
            {
                RemovePoint(final, p);
                final.AddPolygon(p);
            }
            RemovePoint(final, final);
            return final;

        }

        /// <summary>
        /// Removes the last point of polygon when it equals the first point of poly; an empty
        /// polygon is left as it is.
        /// </summary>
        private static void RemovePoint(MbPolygon polygon, MbPolygon poly)
        {
            if (polygon.Count() > 0)
            {
                var a = new MbCartPoint();
                var b = new MbCartPoint();
                polygon.GetPoint(polygon.Count() - 1, a);
                poly.GetPoint(0, b);

                if (a == b)
                {
                    polygon.RemovePoint(polygon.Count() - 1);
                }
            }
        }



        /// <summary>
        /// Judges the face sense from the first loop only; BuildSolid calls it only with a
        /// non-empty list. The loop's curves, oriented with faceSense, are polygonized, and the
        /// sign of the polygon area decides: a non-negative area accepts the sense, while a
        /// negative one makes BuildSolid flip it.
        /// </summary>
        private bool CheckFaceSense(IReadOnlyList<MbLoop> loops, bool faceSense)
        {
            var loop = loops[0];
            var loopCurves = GetLoopCurves(loop, faceSense);
            var polygon = calculatePolygon(loopCurves);
            double area = polygon.Area();
            // double.Epsilon is the smallest positive double, so this branch runs only for an area
            // of exactly zero; the polygon is then inverted and measured again.
            if (System.Math.Abs(area) < double.Epsilon)
            {
                polygon.Inverse();
                area = polygon.Area();
            }
            return area >= 0;
        }



        // собирает одну из оболочек
        public MbSolid BuildSolid(ICollection<Enum> creationErrorDetails)
        {
            // создаем кривые для всех кривых рёбер
            if (!CreateEdgeCurves(creationErrorDetails))
                return null;

            // Builds one MbFace for each registered face after CreateEdgeCurves has filled the
            // edge objects. A face that cannot be fully built is left out rather than stopping the
            // build, and only the shell's closed flag reflects the loss.
            MbSolid result = null;
            var aBuilded = new List<MbFace>();

            int i;
            for (i = 0; i < _aFaces.Count; ++i)
            {
                // Faces whose surface failed to convert are skipped.
                if (_aFaces[i].surfIdx == uint.MaxValue)
                    continue;

                MbSurface surface = _apSurfaces[(int)_aFaces[i].surfIdx].Value;

                var aBoundLoops1 = new List<MbLoop>();

                foreach (var ilo in _aFaces[i].loops)
                {
                    var aOtrEdges1 = new List<MbOrientedEdge>();
                    foreach (var ile in ilo.edges)
                    {
                        // A bound edge that is missing or got no curve edge drops the whole loop.
                        // The break on the empty list below then ends the scan of this face's
                        // loops, and the count check rejects the face.
                        if (ile.Key == uint.MaxValue || _apEdges[(int)ile.Key].Value == null)
                        {
                            aOtrEdges1.Clear();
                            break;
                        }

                        aOtrEdges1.Add(new MbOrientedEdge(_apEdges[(int)ile.Key].Value, ile.Value));
                    }
                    // Also reached by a loop with no edges at all, such as one from a bound that
                    // is not an IIfcEdgeLoop.
                    if (!aOtrEdges1.Any())
                        break;
                    var loop = new MbLoop();
                    foreach (var oedg in aOtrEdges1)
                        loop.AddEdge(oedg);

                    // AddPoleToLoop then reads the already shifted parameter curves, so the pole
                    // segment joins the corrected end points.
                    FixFaceLoopParamCurves(loop, surface, _aFaces[i].sameSense);
                    AddPoleToLoop(loop, surface, _aFaces[i].sameSense);

                    aBoundLoops1.Add(loop);
                }

                // A face is built only when every one of its loops was built.
                if (aBoundLoops1.Count != _aFaces[i].loops.Count || !aBoundLoops1.Any())
                    continue;

                // _aFaces holds structs, so the flipped sense is written back through a copy. The
                // period fix is then repeated for every loop with the new sense; pole edges
                // already added stay as they are.
                if (!CheckFaceSense(aBoundLoops1, _aFaces[i].sameSense))
                {
                    var f = _aFaces[i];
                    f.sameSense = !_aFaces[i].sameSense;
                    _aFaces[i] = f;
                    foreach (var loop in aBoundLoops1)
                    {
                        FixFaceLoopParamCurves(loop, surface, _aFaces[i].sameSense);
                    }
                }

                var curveBoundedSurface = new MbCurveBoundedSurface(surface);
                var aBuildFace = new MbFace(curveBoundedSurface.GetMbSurface(), _aFaces[i].sameSense);

                foreach (var loop in aBoundLoops1)
                {
                    aBuildFace.AddLoop(loop);
                }

                aBuildFace.UpdateSurfaceBounds(true);

                aBuilded.Add(aBuildFace);
            }

            // A face skipped for any reason makes the count smaller, and the shell is then not
            // marked closed; otherwise IsClosed decides from the edge sides.
            bool bAllBuilded = aBuilded.Count == _aFaces.Count;

            var aBuildShell = new MbFaceShell();
            foreach (var face in aBuilded)
            {
                aBuildShell.AddFace(face);
            }

            aBuildShell.SetClosed(bAllBuilded && IsClosed());

            result = action_solid_c.CreateSolid(aBuildShell, NameMakerFactory.Create());
            return result;
        }

        /// <summary>
        /// Treats two parameter curves as the same when both pairs of limit points match
        /// (DistanceToPoint2 at most 1e-4) and their lengths agree within 1% of the first length.
        /// Lengths below 1e-9 count as zero: two zero-length curves match, but zero against nonzero
        /// never does. Lengths 10 and 10.05 match (0.05 &lt; 0.1); 10 and 10.2 do not.
        /// </summary>
        private static bool IsSimilarCurves(MbCurve curve1, MbCurve curve2)
        {
            if (curve1.GetLimitPoint(linktype: 1).DistanceToPoint2(ver: curve2.GetLimitPoint(linktype: 1)) > 1.0E-4 ||
                curve1.GetLimitPoint(linktype: 2).DistanceToPoint2(ver: curve2.GetLimitPoint(linktype: 2)) > 1.0E-4)
                return false;

            bool bZeroLengthEval1 = false; // если кривая нулевой длины, curve.GetLengthEvaluation может выдавать 1e-10, что будет неверно
            bool bZeroLengthEval2 = false; // если кривая нулевой длины, curve.GetLengthEvaluation может выдавать 1e-10, что будет неверно

            var double1 = curve1.GetLengthEvaluation();
            if (double1 < 1e-9)
            {
                double1 = 0;
                bZeroLengthEval1 = true;
            }
            var double2 = curve2.GetLengthEvaluation();
            if (double2 < 1e-9)
            {
                double2 = 0;
                bZeroLengthEval2 = true;
            }

            if (bZeroLengthEval1 & bZeroLengthEval2) // кривые имеют нулевую длину
                return true;

            return System.Math.Abs(double1 - double2) < 0.01 * double1; // не ноль
        }
        /// <summary>
        /// Same test for 3D curves. CreateEdgeCurves uses it to check that a curve found on a
        /// surface still runs between the edge curve's end points and has the same length.
        /// </summary>
        private static bool IsSimilarCurves(MbCurve3D curve1, MbCurve3D curve2)
        {
            if (curve1.GetLimitPoint(linktype: 1).DistanceToPoint2(ver: curve2.GetLimitPoint(linktype: 1)) > 1.0E-4 ||
                curve1.GetLimitPoint(linktype: 2).DistanceToPoint2(ver: curve2.GetLimitPoint(linktype: 2)) > 1.0E-4)
                return false;

            bool bZeroLengthEval1 = false; // если кривая нулевой длины, curve.GetLengthEvaluation может выдавать 1e-10, что будет неверно
            bool bZeroLengthEval2 = false; // если кривая нулевой длины, curve.GetLengthEvaluation может выдавать 1e-10, что будет неверно

            var double1 = curve1.GetLengthEvaluation();
            if (double1 < 1e-9)
            {
                double1 = 0;
                bZeroLengthEval1 = true;
            }
            var double2 = curve2.GetLengthEvaluation();
            if (double2 < 1e-9)
            {
                double2 = 0;
                bZeroLengthEval2 = true;
            }

            if (bZeroLengthEval1 & bZeroLengthEval2) // кривые имеют нулевую длину
                return true;
            return System.Math.Abs(double1 - double2) < 0.01 * double1; // не ноль
        }

        // создаем кривые для рёбер
        private bool CreateEdgeCurves(ICollection<Enum> creationErrorDetails)
        {
            // Builds the MbCurveEdge of each edge from its 3D curve. A curve that is already a
            // surface intersection curve is used directly. Otherwise the curve is trimmed to the
            // edge's vertices, a parameter curve is sought on each adjacent surface, and the
            // results are combined into a new intersection curve. An edge for which no curve
            // results keeps a null value, which later drops every face using it. Failed C3D
            // results are appended to creationErrorDetails, and the method returns true once all
            // edges have been visited.
            for (int i = 0; i < _apEdges.Count; i++)
            {

                // Edges flagged polus, edges without a curve, edges used by no face and edges
                // whose curve slot holds null are skipped.
                if (_aEdges[i].polus || _aEdges[i].curveIdx == uint.MaxValue)
                    continue;
                if (_aEdges[i].leftIdx == uint.MaxValue && _aEdges[i].rightIdx == uint.MaxValue)
                    continue;
                if (_apCurves[(int)_aEdges[i].curveIdx].Value == null)
                    continue;
                // Inversion and trimming below act on the curve returned by DuplicateCurve, not on
                // the entry in _apCurves, which every edge with the same curve label shares.
                MbCurve3D curve = action_curve3d_c.DuplicateCurve(_apCurves[(int)_aEdges[i].curveIdx].Value);

                MbSurfaceIntersectionCurve crvIntCrv = null;
                if (_aEdges[i].curveIdx != uint.MaxValue)
                {
                    crvIntCrv = curve.AsMbSurfaceIntersectionCurve();
                }

                // An intersection curve already carries its parameter curves, so the edge is made
                // directly; the IFC sameSense is kept and the curve is not inverted.
                if (crvIntCrv != null)
                {
                    _apEdges[i].Value = new MbCurveEdge(_apVertices[(int)_aEdges[i].startIdx].Value, _apVertices[(int)_aEdges[i].endIdx].Value,
                    crvIntCrv, _aEdges[i].sameSense);
                    continue;
                }

                MbCartPoint3D start = new MbCartPoint3D();
                MbCartPoint3D end = new MbCartPoint3D();
                _apVertices[(int)_aEdges[i].startIdx].Value.GetCartPoint(start);
                _apVertices[(int)_aEdges[i].endIdx].Value.GetCartPoint(end);

                // A side counts only when a face index is recorded for it and that face's surface
                // converted.
                bool hasLeft = _aEdges[i].leftIdx != uint.MaxValue && _aFaces[(int)_aEdges[i].leftIdx].surfIdx != uint.MaxValue;
                bool hasRight = _aEdges[i].rightIdx != uint.MaxValue && _aFaces[(int)_aEdges[i].rightIdx].surfIdx != uint.MaxValue;

                MbSurface left = null;
                if (hasLeft)
                    left = _apSurfaces[(int)_aFaces[(int)_aEdges[i].leftIdx].surfIdx].Value;

                MbSurface right = null;
                if (hasRight)
                    right = _apSurfaces[(int)_aFaces[(int)_aEdges[i].rightIdx].surfIdx].Value;

                // After this inversion the curve runs from the start vertex to the end vertex,
                // which is why the edge built at the end passes sameSense true.
                if (!_aEdges[i].sameSense)
                    curve.Inverse();

                var tmin = curve.GetTMin();
                var tmax = curve.GetTMax();

                // Попробуем выполнить растяжение      
                if (curve.NearPointProjection(start, ref tmin, false, null) &&
                    curve.NearPointProjection(end, ref tmax, false, null))
                {
                    MbCurve3D newCurve = curve.Trimmed(tmin, tmax,
                        1, false);
                    if (!((NetBase)newCurve).IsNullNative)
                        curve = newCurve;
                }



                MbCurve leftCurve = null;
                MbCurve rightCurve = null;

                var vl = new MbCartPoint();
                var vr = new MbCartPoint();
                var pl = new MbCartPoint();
                var pr = new MbCartPoint();


                // Index 0 handles the left surface and 1 the right. Row j of ppArray holds that
                // side's parameter-space start and end points: vl and vr for the left, pl and pr
                // for the right.
                var pArray = new[] { left, right };
                var ppArray = new[,] { { vl, vr }, { pl, pr } };
                for (int j = 0; j < 2; j++)
                {
                    if (pArray[j] == null)
                        continue;

                    MbCurve crv = null;
                    using (var cv1 = C3DHelpers.GetCurve3DVect())
                    {
                        if (crv == null)
                        {
                            // First attempt: project the curve onto the surface. The result is
                            // accepted only when exactly one curve results, it is a surface curve,
                            // and it matches the edge curve by IsSimilarCurves. A failed call is
                            // recorded even if the second attempt then succeeds.
                            var results = action_surface_curve_c.CurveProjection(pArray[j], curve, null, true, false, cv1);
                            if (results == MbResultType.result_ok && cv1.elem_count == 1)
                            {
                                MbCurve3D c = cv1.get_elem(0);
                                var projected = c.AsSurfaceCurve();
                                if (projected != null && IsSimilarCurves(c, curve))
                                {
                                    crv = projected.GetCurve();
                                }
                            }
                            if (results != MbResultType.result_ok)
                                creationErrorDetails.Add(results);
                        }

                        // Second attempt, made only if the first gave nothing: build the curve on
                        // the surface directly, with the same similarity check.
                        if (crv == null)
                        {
                            MbCurve3D c = null;
                            var results = action_curve3d_c.CurveOnSurface(curve, pArray[j], true, true, ref c);
                            if (results == MbResultType.result_ok)
                            {
                                var projected = c.AsSurfaceCurve();
                                if (projected != null && IsSimilarCurves(projected.GetMbCurve3D(), curve))
                                {
                                    crv = projected.GetCurve();
                                }
                            }
                            if (results != MbResultType.result_ok)
                                creationErrorDetails.Add(results);

                        }

                        // A parameter curve found here supplies that side's parameter end points,
                        // and a duplicate of it is kept as leftCurve or rightCurve.
                        if (crv != null)
                        {
                            if (j == 0)
                            {
                                vl = crv.GetLimitPoint(1);
                                vr = crv.GetLimitPoint(2);
                                leftCurve = action_curve_c.DuplicateCurve(crv);
                            }
                            else
                            {
                                pl = crv.GetLimitPoint(1); ;
                                pr = crv.GetLimitPoint(2);
                                rightCurve = action_curve_c.DuplicateCurve(crv);
                            }
                        }
                        else
                        {
                            // Если проекция не выполнена, то используем NearPointProjection 
                            for (int coord = 0; coord < 2; ++coord)
                            {
                                MbCartPoint3D point = (coord == 0) ? start : end; // получаем концевые точки C3D

                                // The stored point's current coordinates serve as the starting
                                // guess, and the projection result is written back into the same
                                // point object.
                                double u = ppArray[j, coord].GetX();
                                double v = ppArray[j, coord].GetY();

                                // проекция точки (ближайшая точка в пространстве параметров)
                                pArray[j].NearPointProjection(point, ref u, ref v, true);
                                ppArray[j, coord].SetX(u);
                                ppArray[j, coord].SetY(v);
                            }
                        }
                    }
                }

                // With only one usable side, the edge needs that side's parameter curve, otherwise
                // no edge is made. If neither side exists, this first test already skips the edge.
                if (!hasRight && leftCurve == null) // не получили кривую
                    continue;

                if (!hasLeft && rightCurve == null)
                    continue;

                var bLeftNulLock = false;
                var bRightNulLock = false;

                // These flags are passed to CurveOnSurface and to MbIntCurveParams; they are false
                // only for a surface whose IsA() code is 310.
                if (left != null)
                    bLeftNulLock = (int)left.GetMbSpaceItem().IsA() != 310;

                if (right != null)
                    bRightNulLock = (int)right.GetMbSpaceItem().IsA() != 310;

                MbCurve curve1 = null;
                MbCurve curve2 = null;
                MbeCurveBuildType buildType = 0;
                bool crvTwo = false;
                // A one-sided edge uses the same parameter curve and surface for both halves of
                // the intersection curve.
                if (!hasRight)
                {
                    curve1 = leftCurve; // base
                    curve2 = leftCurve; // crv
                    right = left;
                    buildType = (MbeCurveBuildType)(-1); // copy base if exist;
                    crvTwo = true;
                }
                else if (!hasLeft)
                {
                    curve1 = rightCurve; // base
                    curve2 = rightCurve; // crv
                    left = right;
                    buildType = (MbeCurveBuildType)(-1); // copy base if exist;
                    crvTwo = true;
                }
                else
                {

                    // With both sides present, the 3D curve is placed on each surface again,
                    // independently of the curves found earlier.
                    MbCurve3D ci1 = null;
                    MbCurve3D ci2 = null;

                    var leftResults = action_curve3d_c.CurveOnSurface(curve, left, true, bLeftNulLock, ref ci1);
                    var rightResults = action_curve3d_c.CurveOnSurface(curve, right, true, bRightNulLock, ref ci2);

                    var curvesl = leftResults == MbResultType.result_ok ? ci1.AsSurfaceCurve() : null;
                    var curvesr = rightResults == MbResultType.result_ok ? ci2.AsSurfaceCurve() : null;

                    // If neither side worked, the intersection of the two surfaces is computed,
                    // guided by the 3D curve and the parameter end points gathered above; if that
                    // fails too, no edge is made.
                    if (curvesl == null && curvesr == null)
                    {
                        creationErrorDetails.Add(leftResults);
                        creationErrorDetails.Add(rightResults);
                        var tp = new MbIntCurveParams(vl, vr, bLeftNulLock, pl, pr, bRightNulLock, curve, false, true, NameMakerFactory.Create());
                        var ir = new MbIntCurveResults();
                        // построить кривую пересечения
                        var results = action_surface_curve_c.IntersectionCurve(left, right, tp, ir);

                        if (results == MbResultType.result_ok)
                        {
                            curve1 = ir.GetCurve1().FromPointer();
                            curve2 = ir.GetCurve2().FromPointer();
                            crvTwo = true;
                        }
                        else
                        {
                            creationErrorDetails.Add(results);
                        }
                    }
                    else if (curvesl != null && curvesr != null)
                    {
                        curve1 = curvesl.GetCurve();
                        curve2 = curvesr.GetCurve();
                        crvTwo = true;
                        // incase of first edge in case of Line for example

                        if (curve1 != null && curve2 != null && leftCurve != null && rightCurve != null)
                            if (!IsSimilarCurves(curve1, leftCurve) || !IsSimilarCurves(curve2, rightCurve))
                            {
                                curve1 = leftCurve;
                                curve2 = rightCurve;
                                buildType = (MbeCurveBuildType)2; // copy base if exist;
                            }



                    }
                    else
                    {
                        // Only one side succeeded here. The edge is built only if both earlier
                        // curves are available; otherwise its value stays null.
                        if (leftCurve != null && rightCurve != null)
                        {
                            //in case of toroid, many of this type in revit
                            crvTwo = true;
                            curve1 = leftCurve;
                            curve2 = rightCurve;
                            buildType = (MbeCurveBuildType)2; // copy base if exist;
                        }
                    }
                }

                // The new edge joins the start and end vertices; sameSense is true because the
                // curve was already inverted when the IFC sense was false.
                if (crvTwo)
                {
                    var mbCurve = new MbSurfaceIntersectionCurve(left, curve1, right, curve2, buildType,
                        true, true);

                    _apEdges[i].Value = new MbCurveEdge(_apVertices[(int)_aEdges[i].startIdx].Value,
                         _apVertices[(int)_aEdges[i].endIdx].Value, mbCurve, true);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the vertex with this EntityLabel, adding the vertex the first time
        /// the label is seen. Only IIfcCartesianPoint geometry is converted; any other geometry
        /// returns uint.MaxValue and is not stored, so a later call with the same label tries
        /// again. The lookup scans the whole list on every call.
        /// </summary>
        protected uint AddVertex(IIfcVertexPoint iVrx)
        {
            var it = _apVertices.FirstOrDefault(x => x.Key == iVrx.EntityLabel);
            uint idx;
            if (it == null)
            {
                idx = (uint)_apVertices.Count;

                if (iVrx.VertexGeometry is IIfcCartesianPoint crtPnt)
                {
                    idx = (uint)_apVertices.Count;
                    _apVertices.Add(new VertexPair(iVrx.EntityLabel, new MbVertex(IfcGeometryPrimitivesConverter.convPoint3D(crtPnt))));
                }
                else
                {
                    idx = uint.MaxValue;
                }
            }
            else
            {
                idx = (uint)_apVertices.IndexOf(it);
            }
            return idx;
        }

        /// <summary>
        /// Same lookup-or-convert pattern for edge curves: a null result from convCurve3D gives
        /// uint.MaxValue, and nothing is stored in that case.
        /// </summary>
        protected uint AddCurve(IIfcCurve iCurve)
        {
            var it = _apCurves.FirstOrDefault(x => x.Key == iCurve.EntityLabel);
            uint idx;
            if (it == null)
            {
                var crv = IfcSurfaceCurveConverter.convCurve3D(iCurve);
                if (crv != null)
                {
                    idx = (uint)_apCurves.Count;
                    _apCurves.Add(new CurvePair(iCurve.EntityLabel, crv));
                }
                else
                {
                    idx = uint.MaxValue;
                }
            }
            else
            {
                idx = (uint)_apCurves.IndexOf(it);
            }
            return idx;
        }

        /// <summary>
        /// Same lookup-or-convert pattern for face surfaces, giving uint.MaxValue when convSurfaceC
        /// returns null.
        /// </summary>
        private uint AddSurface(IIfcSurface iSurface)
        {
            var it = _apSurfaces.FirstOrDefault(x => x.Key == iSurface.EntityLabel);
            uint idx;
            if (it != null)
            {
                idx = (uint)_apSurfaces.IndexOf(it);
            }
            else
            {
                var surf = IfcSurfaceCurveConverter.convSurfaceC(iSurface);
                if (surf != null)
                {
                    idx = (uint)_apSurfaces.Count;
                    _apSurfaces.Add(new SurfacePair(iSurface.EntityLabel, surf));
                }
                else
                {
                    idx = uint.MaxValue;
                }
            }
            return idx;
        }

        /// <summary>
        /// Returns true only if every edge was used by faces on both sides. An edge seen once with
        /// orientation true and once with false has both indices; an edge seen only once keeps
        /// uint.MaxValue on one side, so the result is false. An empty edge list counts as closed.
        /// </summary>
        private bool IsClosed()
        {
            foreach (var eIt in _aEdges)
            {
                if (eIt.leftIdx == uint.MaxValue || eIt.rightIdx == uint.MaxValue)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Registers an edge as seen from face iFace; iLeft, the oriented-edge orientation, puts
        /// the face on the left, otherwise on the right. The first use creates the edge_t and a
        /// null EdgePair at the same index. Later uses only fill or overwrite the side named by
        /// iLeft, so two uses with the same orientation leave the other side empty.
        /// </summary>
        protected uint AddCurveEdge(IIfcEdgeCurve iEdge, uint iFace, bool iLeft)
        {
            var it = _apEdges.FirstOrDefault(x => x.Key == iEdge.EntityLabel);
            uint idx;
            if (it == null)
            {
                var edge = new edge_t();
                // A missing or unconvertible curve yields uint.MaxValue, which makes
                // CreateEdgeCurves skip the edge.
                edge.curveIdx = iEdge.EdgeGeometry != null ? AddCurve(iEdge.EdgeGeometry) : uint.MaxValue;
                if (iEdge.EdgeStart is IIfcVertexPoint crtPnt)
                    edge.startIdx = AddVertex(crtPnt);
                if (iEdge.EdgeEnd is IIfcVertexPoint endPnt)
                    edge.endIdx = AddVertex(endPnt);
                edge.sameSense = (bool)iEdge.SameSense;
                edge.polus = false;

                if (iLeft)
                {
                    edge.leftIdx = iFace;
                    edge.rightIdx = uint.MaxValue;
                } 
                else
                {
                    edge.leftIdx = uint.MaxValue;
                    edge.rightIdx = iFace;
                }

                idx = (uint)_apEdges.Count;
                _aEdges.Add(edge);

                _apEdges.Add(new EdgePair(iEdge.EntityLabel, null));
            }
            else
            {
                idx = (uint)_apEdges.IndexOf(it);
                if (iLeft)
                {
                    edge_t edg1 = _aEdges[(int)idx];
                    edg1.leftIdx = iFace;
                    _aEdges[(int)idx] = edg1;
                }
                else
                {
                    edge_t edg2 = _aEdges[(int)idx];
                    edg2.rightIdx = iFace;
                    _aEdges[(int)idx] = edg2;
                }
                
            }

            return idx;
        }

        /// <summary>
        /// Resolves an oriented edge to its edge index and orientation. Only IIfcEdgeCurve elements
        /// are registered; anything else yields uint.MaxValue, which makes BuildSolid drop the face
        /// that uses it.
        /// </summary>
        public virtual KeyValuePair<uint, bool> AddOrientedEdge(IIfcOrientedEdge iEdge, uint iFace)
        {
            if (iEdge.EdgeElement is IIfcEdgeCurve ec)
            {
                var orm = (bool)iEdge.Orientation;
                return new KeyValuePair<uint, bool>(AddCurveEdge(ec, iFace, orm), orm);
            }

            return new KeyValuePair<uint, bool>(uint.MaxValue, false); // edge without curve
        }
        /// <summary>
        /// Builds the loop record of one face bound. Only IIfcEdgeLoop bounds produce edges; any
        /// other bound leaves the list empty, which BuildSolid treats as a failed loop.
        /// </summary>
        private loop_t AddLoop(IIfcFaceBound iBound, uint iFace, bool isOuter)
        {
            var loop = new loop_t();
            loop.edges = new List<KeyValuePair<uint, bool>>();

            loop.sameSense = (bool)iBound.Orientation;
            loop.isOuter = isOuter;
            if (iBound.Bound is IIfcEdgeLoop el)
            {
                foreach (var ie in el.EdgeList)
                    loop.edges.Add(AddOrientedEdge(ie, iFace));
            }

            return loop;
        }
    }
}
