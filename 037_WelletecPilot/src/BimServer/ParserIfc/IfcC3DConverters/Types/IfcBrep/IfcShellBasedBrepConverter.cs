/*
 * Builds a solid from a connected face set by feeding its surface faces into the inherited brep
 * builder and then asking it to build the solid. Oriented edges go either to the inherited
 * curve-edge path or to AddEdge. AddEdge records each plain edge once by its entity label, stores
 * its vertex indices and a straight line through them, and notes which face lies on its left or
 * right. The lists _aEdges and _apEdges grow together, so an index found in one addresses the same
 * edge in the other.
 */
using Welletec.Pilot.BimServer.ParserCore;
using Microsoft.Extensions.Logging;
using Net;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.TopologyResource;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    internal class IfcShellBasedBrepConverter : IfcBrepBuilder
    {
       
        public static MbSolid convFacetedShell(IIfcConnectedFaceSet ipItem, 
            ICollection<Enum> creationErrorDetails)
        {
            var builder = new IfcShellBasedBrepConverter();

            // Faces that are not IIfcFaceSurface are skipped, so a set with none of them reaches
            // BuildSolid with no faces added.
            foreach (var aFace in ipItem.CfsFaces)
            {
                if (aFace is IIfcFaceSurface iifcSurfaceFace)
                    builder.AddFace(iifcSurfaceFace);
            }

            return builder.BuildSolid(creationErrorDetails);
        }

        /// <summary>
        /// Returns the builder's edge index paired with the orientation flag. The same flag decides
        /// whether the face is stored as the edge's left or right neighbour.
        /// </summary>
        public override KeyValuePair<uint, bool> AddOrientedEdge(IIfcOrientedEdge iEdge, uint iFace)
        {
            var orientation = (bool)iEdge.Orientation;

            if (iEdge.EdgeElement is IIfcEdgeCurve)
            {
                var curveEdge = (IIfcEdgeCurve)iEdge.EdgeElement;

                return new KeyValuePair<uint, bool>(AddCurveEdge(curveEdge, iFace, orientation), orientation);
            }
            else
            {
                return new KeyValuePair<uint, bool>(AddEdge((IfcEdge)iEdge.EdgeElement, iFace, orientation), orientation);
            }
        }

        //it probably would be better to add eg MbLineSegment, but they are unaccessible via csharp
        private uint AddLineSegment(uint v1, uint v2)
        {
            // The line is made in a throwaway in-memory IFC model, and AddCurve runs inside the
            // using block while that model is still open.
            using (var model = new Xbim.IO.Memory.MemoryModel(new EntityFactoryIfc4(), loggerFactory: null))
            using (var txn = model.BeginTransaction("IfcLineSegment"))
            {
                var p1 = new MbCartPoint3D();
                var p2 = new MbCartPoint3D();
                _apVertices[(int)v1].Value.GetCartPoint(p1);
                _apVertices[(int)v2].Value.GetCartPoint(p2);
                var dir = new MbVector3D(p1, p2);

                IfcLine line = model.Instances.New<IfcLine>();
                IfcCartesianPoint point = model.Instances.New<IfcCartesianPoint>(c => c.SetXYZ(p1.GetX(), p1.GetY(), p1.GetZ()));
                IfcVector vector = model.Instances.New<IfcVector>();
                // Length is read before Normalize so the vector spans exactly from v1 to v2: for
                // p1 (0,0,0) and p2 (3,4,0) the magnitude is 5 and the direction becomes (0.6,
                // 0.8, 0).
                vector.Magnitude = dir.Length();
                dir.Normalize();

                IfcDirection direction = model.Instances.New<IfcDirection>(c => c.SetXYZ(dir.GetX(), dir.GetY(), dir.GetZ()));

                line.Pnt = point;
                vector.Orientation = direction;
                line.Dir = vector;

                return AddCurve(line);
                
                
            }
        }

        private uint AddEdge(IfcEdge iEdge, uint iFace, bool iLeft)
        {
            uint index;

            //passed iEdge can potentially be any of the three subtypes of IIfcEdge
            var foundPair = _apEdges.FirstOrDefault(x => x.Key == iEdge.EntityLabel);
            if (foundPair == null)
            {
                var edge = new edge_t();
                //we only need start and end vertices from IfcEdge. 
                //Assuming topology is correct, we get actual curve from an IfcOrientedEdge, in AddOrientedEdge()
                if (iEdge.EdgeStart is IIfcVertexPoint iifcVertexPoint)
                    edge.startIdx = AddVertex(iifcVertexPoint);
                if (iEdge.EdgeEnd is IIfcVertexPoint iifcVertexPoint1)
                    edge.endIdx = AddVertex(iifcVertexPoint1);


                // An edge lacking either vertex index gets no curve; uint.MaxValue stands for
                // "none" here, as it does in the left and right face fields.
                if (edge.startIdx == uint.MaxValue || edge.endIdx == uint.MaxValue)
                {
                    edge.curveIdx = uint.MaxValue;
                }
                else
                {
                    edge.curveIdx = AddLineSegment(edge.startIdx, edge.endIdx);
                }


                edge.sameSense = true;
                edge.polus = false;
                // A new edge knows only one face, and the other side stays uint.MaxValue until the
                // edge is met again from its neighbour.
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

                // Taken before the Add calls, so it is the position the new edge gets in both
                // lists.
                index = (uint)_apEdges.Count;

                _aEdges.Add(edge);
                _apEdges.Add(new EdgePair(iEdge.EntityLabel, null));
            }
            else
            {
                // For a known edge only the side chosen by iLeft is set, overwriting any face
                // stored there before; the entry is read, changed and written back into the list.
                index = (uint)_apEdges.IndexOf(foundPair);
                if (iLeft)
                {
                    var edge = _aEdges[(int)index];
                    edge.leftIdx = iFace;
                    _aEdges[(int)index] = edge;
                }
                else
                {
                    var edge = _aEdges[(int)index];
                    edge.rightIdx = iFace;
                    _aEdges[(int)index] = edge;
                }
            }

            return index;
        }
    }
}
