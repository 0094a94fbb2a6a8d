/*
 * Unpacks a mesh's flat vertex and normal float arrays into point and normal pairs, three floats
 * per pair.
 */
using System.Collections.Generic;
using System.Numerics;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    /// <summary>
    /// GetTrianglePoints sets these properties through res[i], which works because array elements
    /// are changed in place.
    /// </summary>
    public struct VectorPoint
    {
        public Vector3 Point { get; set; }
        public Vector3 Normal { get; set; }
    }
    internal class Box3DUtils
    {
        public static IEnumerable<VectorPoint> GetTrianglePoints(ModelMesh mesh)
        {
            // Integer division drops any trailing one or two floats; for example, 10 vertex floats
            // give 3 entries. Normals uses the same offsets, so it must hold at least as many
            // floats.
            var res = new VectorPoint[mesh.Vertices.Length / 3];

            for (var i=0; i < res.Length; i++)
            {
                res[i].Point = new Vector3(mesh.Vertices[i * 3], mesh.Vertices[i * 3 + 1], mesh.Vertices[i * 3 + 2]);
                res[i].Normal = new Vector3(mesh.Normals[i * 3], mesh.Normals[i * 3 + 1], mesh.Normals[i * 3 + 2]);
            }
            return res;
        }
                     
        public static float GetMinEdge(BBox3D box) 
        {
            return 0.0f;
        }


    }
}
