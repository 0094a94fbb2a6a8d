/*
 * Turns an IFC edge into a kernel 3D curve limited by the edge's start and end vertices. A
 * dispatcher picks the conversion by edge subtype. Curve-backed edges and subedges project their
 * vertices onto the underlying curve to find trim parameters and cut the curve there. An oriented
 * edge reverses the converted curve of the edge it wraps when its orientation is false. Plain
 * edges and straight underlying curves become a line segment between the two vertex points, and
 * null signals that a curve could not be converted or trimmed.
 */
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;

using Net;

using System;

using Xbim.Ifc4.Interfaces;

using Math = System.Math;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types
{
    /// <summary>
    /// Конвертер для IIfcEdge.
    /// Возвращает 3D кривую ребра, обрезанную по его вершинам.
    /// </summary>
    public static class IfcEdgeConverter
    {
        public static MbCurve3D ConvertEdge(IIfcEdge edge)
        {
            // The subtype cases must come before the catch-all non-null case, or every edge would
            // become a straight segment; a null edge throws.
            switch (edge)
            {
                // кривая эджа
                case IIfcEdgeCurve ifcEdgeCurve:
                    return ConvertEdgeCurve(ifcEdgeCurve);
                // ориентированый эдж
                case IIfcOrientedEdge ifcOrientedEdge:
                    return ConvertOrientedEdge(ifcOrientedEdge);
                // сабэдж
                case IIfcSubedge ifcSubEdge:
                    return ConvertSubEdge(ifcSubEdge);
                // обычный эдж
                case not null:
                    return ConvertBaseEdge(edge);
                default:
                    throw new NotSupportedException();
            }
        }

        private static MbCurve3D ConvertEdgeCurve(IIfcEdgeCurve ifcEdgeCurve)
        {
            var basis = IfcCurve3DConverter.convCurve3D(ifcEdgeCurve.EdgeGeometry, null);

            if (basis is null)
            {
                return null;
            }

            // SameSense decides whether the trimmed piece runs with the basis curve's direction or
            // against it.
            return ConvertAsTrimmedEdge(ifcEdgeCurve, basis, ifcEdgeCurve.EdgeStart, ifcEdgeCurve.EdgeEnd, (bool)ifcEdgeCurve.SameSense.Value);
        }

        private static MbCurve3D ConvertOrientedEdge(IIfcOrientedEdge ifcOrientedEdge)
        {
            var curve = ConvertEdge(ifcOrientedEdge.EdgeElement);
            if (null == curve)
            {
                return null;
            }

            if (!(bool)ifcOrientedEdge.Orientation.Value)
            {
                // Orientation false reverses the direction of the curve converted from the element
                // edge.
                curve.Inverse(null);
            }

            return curve;
        }

        private static MbCurve3D ConvertSubEdge(IIfcSubedge ifcSubEdge)
        {
            var edge = ConvertEdge(ifcSubEdge.ParentEdge);
            if (null == edge)
            {
                return null;
            }

            // A subedge is cut from its parent's already trimmed curve and always keeps that
            // curve's direction.
            return ConvertAsTrimmedEdge(ifcSubEdge, edge, ifcSubEdge.EdgeStart, ifcSubEdge.EdgeEnd, true);
        }

        private static MbCurve3D ConvertBaseEdge(IIfcEdge edge)
        {
            var startPt = IfcVertexConverter.ConvertVertex(edge.EdgeStart);
            var endPt = IfcVertexConverter.ConvertVertex(edge.EdgeEnd);

            return new MbLineSegment3D(startPt, endPt).AsMbCurve3D();
        }

        private static MbCurve3D ConvertAsTrimmedEdge(IIfcEdge edge, MbCurve3D pEdgeCurve, IIfcVertex edgeStart, IIfcVertex edgeEnd, bool sameSense)
        {
            // A degenerate curve within 1e-6 is returned untrimmed.
            if (pEdgeCurve.IsDegenerate(1e-6))
            {
                return pEdgeCurve;
            }

            // For a straight curve no parameters are needed, and the segment is rebuilt directly
            // from the vertex points.
            if (pEdgeCurve.IsStraight())
            {
                return ConvertAsStraightEdge(edgeStart, edgeEnd);
            }

            var startPt = IfcVertexConverter.ConvertVertex(edgeStart);
            var endPt = IfcVertexConverter.ConvertVertex(edgeEnd);

            var tmin = pEdgeCurve.GetTMin();
            var tmax = pEdgeCurve.GetTMax();
            var isClosed = pEdgeCurve.IsClosed();

            // The start vertex is projected with tmin as the first guess and the end vertex with
            // tmax, and extension past the ends is allowed; if either projection yields no
            // parameter, the edge yields null.
            var t1 = GetCurveT(pEdgeCurve, startPt, tmin, true, tmin, tmax);
            var t2 = GetCurveT(pEdgeCurve, endPt, tmax, true, tmin, tmax);

            if (!t1.HasValue || !t2.HasValue)
                return null;

            return TrimCurve(pEdgeCurve, t1.Value, t2.Value, sameSense, tmin, tmax, isClosed);
        }

        private static MbCurve3D ConvertAsStraightEdge(IIfcVertex start, IIfcVertex end)
        {
            var startPt = IfcVertexConverter.ConvertVertex(start);
            var endPt = IfcVertexConverter.ConvertVertex(end);

            return new MbLineSegment3D(startPt, endPt).AsMbCurve3D();
        }

        /// <summary>
        /// Returns the parameter of the curve point nearest to point, or null. If the projection
        /// fails, the parameter it left is still accepted when the curve point there matches within
        /// 1e-6, or when it lies strictly inside the range; a value at or beyond either end is
        /// rejected.
        /// </summary>
        private static Double? GetCurveT(MbCurve3D curve, MbCartPoint3D point, Double t, Boolean ext, Double tmin, Double tmax)
        {
            var dist = t;
            var res = curve.NearPointProjection(point, ref dist, ext);

            if (res)
                return dist;

            var p = curve.PointOn(ref dist);

            if (point.IsSame(p, 1e-6))
                return dist;

            if (dist < tmin || Math.Abs(tmin - dist) < Double.Epsilon)
                return null;

            if (dist > tmax || Math.Abs(tmax - dist) < Double.Epsilon)
                return null;

            return dist;
        }

        /// <summary>
        /// Cases are checked in order. A degenerate curve is copied. A closed curve is trimmed from
        /// t1 to t2 with direction set by sameSense. A touching curve with equal parameters is
        /// copied whole. Otherwise the parameters are clamped and ordered. Example on [0,1] with t1
        /// 0.8 and t2 0.2: sameSense trims from 0.2 to 0.8 with sense 1, and without it from 0.8 to
        /// 0.2 with sense -1.
        /// </summary>
        private static MbCurve3D TrimCurve(MbCurve3D basis, Double t1, Double t2, Boolean sameSense, Double tmin, Double tmax, Boolean isClosed)
        {
            if (basis.IsDegenerate(1e-6))
            {
                return action_curve3d_c.DuplicateCurve(basis, Net.Math.DefaultMathVersion());
            }

            if (isClosed)
            {
                return basis.Trimmed(t1, PreciseEquals(t1, t2) ? t1 : t2, sameSense ? 1 : -1);
            }

            if (basis.IsTouch(1e-6) && PreciseEquals(t1, t2))
            {
                return action_curve3d_c.DuplicateCurve(basis, Net.Math.DefaultMathVersion());
            }

            t1 = Math.Clamp(t1, tmin, tmax);
            t2 = Math.Clamp(t2, tmin, tmax);

            // If both vertices clamp to the same parameter, the piece would have zero length, so
            // null is returned.
            if (PreciseEquals(t1, t2))
                return null;

            var d1 = Math.Min(t1, t2);
            var d2 = Math.Max(t1, t2);

            return basis.Trimmed(sameSense ? d1 : d2, sameSense ? d2 : d1, sameSense ? 1 : -1);
        }

        /// <summary>
        /// Uses an absolute tolerance of 1e-6, the same value used for degeneracy and point
        /// matching.
        /// </summary>
        private static Boolean PreciseEquals(Double v1, Double v2)
        {
            return Math.Abs(v1 - v2) < 1e-6;
        }
    }
}
