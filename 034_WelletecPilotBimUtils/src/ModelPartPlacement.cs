using System;
using System.Linq;
using System.Xml.Serialization;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// The placement of a whole model part, stored as XML in the model part's bim_transformation
    /// attribute: a 4x4 matrix, 16 values row by row.
    /// </summary>
    [Serializable]
    public class ModelPartPlacement
    {
        public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ModelPartPlacement));

        public ModelPartPlacement()
        {
            MeshPlacement = CreateIdentityMatrix();
        }

        public double[] MeshPlacement { get; set; }

        public static ModelPartPlacement EmptyModelPartPlacement()
        {
            return new ModelPartPlacement();
        }

        public static double[] CreateIdentityMatrix()
        {
            return new double[]
            {
                1, 0, 0, 0,
                0, 1, 0, 0,
                0, 0, 1, 0,
                0, 0, 0, 1
            };
        }

        public bool IsIdentity() => MeshPlacement != null && MeshPlacement.SequenceEqual(CreateIdentityMatrix());

        // The matrix maps a point p to R*p + t: R in rows 0..2, columns 0..2, t in column 3
        // (indices 3, 7, 11), as the collision detector's and the solid storage's readers take it.

        public Vector3d GetTranslation()
        {
            return new Vector3d(MeshPlacement[3], MeshPlacement[7], MeshPlacement[11]);
        }

        public ModelPartPlacement SetTranslation(Vector3d translation)
        {
            MeshPlacement[3] = translation.X;
            MeshPlacement[7] = translation.Y;
            MeshPlacement[11] = translation.Z;
            return this;
        }

        /// <summary>
        /// The rotation as angles in radians about X, then Y, then Z (R = Rz * Ry * Rx).
        /// </summary>
        public Vector3d GetXYZRotation()
        {
            var m = MeshPlacement;
            var sy = -m[8];
            if (Math.Abs(sy) >= 1 - 1e-12)
            {
                // Y at +-90 degrees: X and Z turn about the same axis; all of it is given to X.
                return new Vector3d(Math.Atan2(-m[6], m[5]), Math.Sign(sy) * Math.PI / 2, 0);
            }

            return new Vector3d(Math.Atan2(m[9], m[10]), Math.Asin(sy), Math.Atan2(m[4], m[0]));
        }

        /// <summary>
        /// Replaces the rotation by R = Rz * Ry * Rx of the angles (radians); the translation stays.
        /// </summary>
        public ModelPartPlacement SetXYZRotation(Vector3d rotation)
        {
            double cx = Math.Cos(rotation.X), sx = Math.Sin(rotation.X);
            double cy = Math.Cos(rotation.Y), sy = Math.Sin(rotation.Y);
            double cz = Math.Cos(rotation.Z), sz = Math.Sin(rotation.Z);
            var m = MeshPlacement;
            m[0] = cy * cz; m[1] = sx * sy * cz - cx * sz; m[2] = cx * sy * cz + sx * sz;
            m[4] = cy * sz; m[5] = sx * sy * sz + cx * cz; m[6] = cx * sy * sz - sx * cz;
            m[8] = -sy; m[9] = sx * cy; m[10] = cx * cy;
            return this;
        }

        public object Clone()
        {
            return new ModelPartPlacement { MeshPlacement = (double[])MeshPlacement?.Clone() };
        }

        public static Vector3d operator *(ModelPartPlacement placement, Vector3d point)
        {
            var m = placement.MeshPlacement;
            return new Vector3d(
                m[0] * point.X + m[1] * point.Y + m[2] * point.Z + m[3],
                m[4] * point.X + m[5] * point.Y + m[6] * point.Z + m[7],
                m[8] * point.X + m[9] * point.Y + m[10] * point.Z + m[11]);
        }
    }
}
