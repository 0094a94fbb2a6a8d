/*
 * Records how faces use one edge. Each attachment increments a forward or backward counter and
 * appends the face to the incident list, and the topology checks read these. For a closed shell,
 * each edge must be traversed once in each direction. An open shell also accepts edges with a
 * single incident face. The reversed curve is built once and cached.
 */
using Net;
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public class BimIfcEdge
    {
        /// <summary>
        /// Counts of face attachments per direction. They are only ever incremented, and
        /// ReplaceFace leaves them unchanged.
        /// </summary>
        private int _traversedForward;
        private int _traversedBackward;
        private readonly List<BimIfcFace> _incidentFaces = new List<BimIfcFace>();
        private MbCurve3D _curveInverse;

        public BimIfcEdge(IUnorientedEdgeId edgeDataId, MbCurve3D curve, int vert0Lbl, int vert1Lbl)
        {
            EdgeDataId = edgeDataId;
            Curve = curve;
            Vert0Lbl = vert0Lbl;
            Vert1Lbl = vert1Lbl;
        }

        public MbCurve3D Curve { get; set; }

        public int Vert0Lbl { get; }
        public int Vert1Lbl { get; }

        //used only for comparing edges, not edge curves
        public IUnorientedEdgeId EdgeDataId { get; }

        public IReadOnlyList<BimIfcFace> IncidentFaces => _incidentFaces;

        public MbCurve3D CurveInverse
        {
            get
            {
                if (_curveInverse != null)
                {
                    return _curveInverse;
                }

                // Cached after the first call, so later assignments to Curve do not refresh it.
                _curveInverse = Curve.InverseDuplicate();
                return _curveInverse;
            }
        }

        public void AttachFaceWithForwardOrientation(BimIfcFace face)
        {
            _traversedForward++;
            _incidentFaces.Add(face);
        }

        public void AttachFaceWithBackwardOrientation(BimIfcFace face)
        {
            _traversedBackward++;
            _incidentFaces.Add(face);
        }

        public bool HasCorrectClosedShellTopology()
        {
            return _traversedForward == 1 && _traversedBackward == 1;
        }

        public bool HasCorrectOpenShellTopology()
        {
            return IsBoundaryEdge() || HasCorrectClosedShellTopology();
        }

        /// <summary>
        /// Reads the counters rather than the list. For example, two forward uses and one backward
        /// use give 3, so this returns true.
        /// </summary>
        public bool HasMoreThanTwoIncidentFaces()
        {
            return _traversedForward + _traversedBackward > 2;
        }
        public bool IsBoundaryEdge()
        {
            return _incidentFaces.Count == 1;
        }
        /// <summary>
        /// Swaps a face in place, keeping its list position and the direction counters. Face
        /// splitting uses it so the edge points to the new face.
        /// </summary>
        public void ReplaceFace(BimIfcFace oldFace, BimIfcFace newFace)
        {
            int index = _incidentFaces.IndexOf(oldFace);
            _incidentFaces[index] = newFace;
        }
    }
}
