/*
 * Assembles one face boundary loop from oriented IFC edges and holds both its 3D and 2D contour
 * forms. Contour3D is built on first read. Each edge contributes its curve, or the reversed copy
 * when the edge is not forward, and compound curves are flattened into their segments before being
 * appended. The result is cached, so edges added after the first read are not reflected in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using Net;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public class BimIfcBound
    {
        public int BoundId { get; set; } = -1;

        public int FaceId { get; set; } = -1;

        private MbContour3D _contour;

        /// <summary>
        /// Segments are appended to the contour in list order, so edges must be listed in loop
        /// sequence.
        /// </summary>
        public List<(BimIfcEdge Edge, bool IsForward)> OrientedEdges { get; } = new List<(BimIfcEdge, bool)>();

        public MbContour3D Contour3D
        {
            get
            {
                if (_contour != null)
                {
                    return _contour;
                }

                // A bound with no edges cannot form a contour. Entries with a null Edge or Curve
                // are skipped in the loop below.
                if (!OrientedEdges.Any())
                {
                    throw new InvalidOperationException("Tried to get contour before having edges");
                }

                _contour = new MbContour3D();
                foreach (var pair in OrientedEdges)
                {
                    if (pair.Edge != null && pair.Edge.Curve != null)
                    {
                        var curve = pair.IsForward ? pair.Edge.Curve : pair.Edge.CurveInverse;
                        foreach (var simpleCurve in GetSimpleCurves(curve))
                        {
                            _contour.SegmentsAdd(simpleCurve, true);
                        }
                    }
                }
                return _contour;
            }
        }

        /// <summary>
        /// If the curve is itself a contour, this yields its segments in index order; otherwise it
        /// yields the curve unchanged.
        /// </summary>
        private IEnumerable<MbCurve3D> GetSimpleCurves(MbCurve3D pCurve)
        {
            var curve3D = pCurve.AsMbContour3D();
            if (curve3D is null)
            {
                yield return pCurve;
                yield break;
            }

            for (ulong iSegment = 0; iSegment < curve3D.GetSegmentsCount(); iSegment++)
            {
                MbCurve3D iCurve = curve3D.GetSegment(iSegment);
                yield return iCurve;
            }
        }

        public MbContour Contour2D { get; set; }

        public bool IsOuter { get; set; }

        public override string ToString()
        {
            // A bound not tied to a face prints as "#5"; with FaceId 12, the same bound prints as
            // "#12.5".
            if (FaceId < 0)
                return $"#{BoundId}";
            return $"#{FaceId}.{BoundId}";
        }
    }
}
