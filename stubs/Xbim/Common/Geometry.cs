// Stand-in for Xbim.Common.Geometry (Xbim.Essentials): the value types for vectors, boxes and
// 4x4 transforms, with their arithmetic and their byte-array form (doubles, little-endian) as
// the toolkit has them. Nothing here needs a geometry engine.
using System;
using System.IO;

namespace Xbim.Common.Geometry
{
    public struct XbimVector3D
    {
        public double X;
        public double Y;
        public double Z;

        public XbimVector3D(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public static XbimVector3D Zero => new XbimVector3D(0, 0, 0);

        public static XbimVector3D operator *(XbimVector3D v, double factor) => new XbimVector3D(v.X * factor, v.Y * factor, v.Z * factor);
        public static XbimVector3D operator *(double factor, XbimVector3D v) => v * factor;
    }

    public struct XbimPoint3D
    {
        public double X;
        public double Y;
        public double Z;

        public XbimPoint3D(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }
    }

    /// <summary>Axis-aligned box: the minimum corner (X, Y, Z) and the sizes.</summary>
    public struct XbimRect3D
    {
        public double X;
        public double Y;
        public double Z;
        public double SizeX;
        public double SizeY;
        public double SizeZ;

        public XbimRect3D(double x, double y, double z, double sizeX, double sizeY, double sizeZ)
        {
            X = x; Y = y; Z = z; SizeX = sizeX; SizeY = sizeY; SizeZ = sizeZ;
        }

        /// <summary>The minimum corner.</summary>
        public XbimPoint3D Location => new XbimPoint3D(X, Y, Z);

        public bool IsEmpty => SizeX < 0 || SizeY < 0 || SizeZ < 0;

        public static XbimRect3D Empty => new XbimRect3D(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity,
            double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);

        /// <summary>Grows this box to enclose the other.</summary>
        public void Union(XbimRect3D other)
        {
            if (other.IsEmpty)
                return;
            if (IsEmpty)
            {
                this = other;
                return;
            }
            var minX = Math.Min(X, other.X);
            var minY = Math.Min(Y, other.Y);
            var minZ = Math.Min(Z, other.Z);
            var maxX = Math.Max(X + SizeX, other.X + other.SizeX);
            var maxY = Math.Max(Y + SizeY, other.Y + other.SizeY);
            var maxZ = Math.Max(Z + SizeZ, other.Z + other.SizeZ);
            this = new XbimRect3D(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
        }

        /// <summary>The box around the eight transformed corners.</summary>
        public static XbimRect3D TransformBy(XbimRect3D rect, XbimMatrix3D m)
        {
            double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;
            foreach (var x in new[] { rect.X, rect.X + rect.SizeX })
                foreach (var y in new[] { rect.Y, rect.Y + rect.SizeY })
                    foreach (var z in new[] { rect.Z, rect.Z + rect.SizeZ })
                    {
                        m.Transform(x, y, z, out var rx, out var ry, out var rz);
                        minX = Math.Min(minX, rx); minY = Math.Min(minY, ry); minZ = Math.Min(minZ, rz);
                        maxX = Math.Max(maxX, rx); maxY = Math.Max(maxY, ry); maxZ = Math.Max(maxZ, rz);
                    }
            return new XbimRect3D(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
        }

        /// <summary>X, Y, Z, SizeX, SizeY, SizeZ as six doubles.</summary>
        public byte[] ToDoublesArray()
        {
            using var ms = new MemoryStream(6 * sizeof(double));
            using var bw = new BinaryWriter(ms);
            bw.Write(X); bw.Write(Y); bw.Write(Z);
            bw.Write(SizeX); bw.Write(SizeY); bw.Write(SizeZ);
            return ms.ToArray();
        }

        /// <summary>Reads six doubles (ToDoublesArray), or six floats from a 24-byte array.</summary>
        public static XbimRect3D FromArray(byte[] array)
        {
            using var ms = new MemoryStream(array);
            using var br = new BinaryReader(ms);
            if (array.Length == 6 * sizeof(float))
                return new XbimRect3D(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
            return new XbimRect3D(br.ReadDouble(), br.ReadDouble(), br.ReadDouble(), br.ReadDouble(), br.ReadDouble(), br.ReadDouble());
        }
    }

    /// <summary>
    /// 4x4 transform for row vectors (p' = p * M); the translation is OffsetX/Y/Z in row 4.
    /// </summary>
    public struct XbimMatrix3D
    {
        public double M11, M12, M13, M14;
        public double M21, M22, M23, M24;
        public double M31, M32, M33, M34;
        public double OffsetX, OffsetY, OffsetZ, M44;

        public XbimMatrix3D(double m11, double m12, double m13, double m14,
            double m21, double m22, double m23, double m24,
            double m31, double m32, double m33, double m34,
            double offsetX, double offsetY, double offsetZ, double m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            OffsetX = offsetX; OffsetY = offsetY; OffsetZ = offsetZ; M44 = m44;
        }

        public static XbimMatrix3D Identity => new XbimMatrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public static XbimMatrix3D CreateTranslation(double x, double y, double z)
        {
            var m = Identity;
            m.OffsetX = x; m.OffsetY = y; m.OffsetZ = z;
            return m;
        }

        public static XbimMatrix3D Copy(XbimMatrix3D m) => m;

        /// <summary>Scales every element of the upper 3x3 part (this matrix is changed).</summary>
        public void Scale(double scale)
        {
            M11 *= scale; M12 *= scale; M13 *= scale;
            M21 *= scale; M22 *= scale; M23 *= scale;
            M31 *= scale; M32 *= scale; M33 *= scale;
        }

        /// <summary>a then b, for row vectors (p * a * b).</summary>
        public static XbimMatrix3D Multiply(XbimMatrix3D a, XbimMatrix3D b) => a * b;

        public static XbimMatrix3D operator *(XbimMatrix3D a, XbimMatrix3D b)
        {
            var x = a.ToRows();
            var y = b.ToRows();
            var r = new double[16];
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    for (var k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new XbimMatrix3D(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
        }

        private double[] ToRows() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44 };

        internal void Transform(double x, double y, double z, out double rx, out double ry, out double rz)
        {
            var w = x * M14 + y * M24 + z * M34 + M44;
            if (w == 0)
                w = 1;
            rx = (x * M11 + y * M21 + z * M31 + OffsetX) / w;
            ry = (x * M12 + y * M22 + z * M32 + OffsetY) / w;
            rz = (x * M13 + y * M23 + z * M33 + OffsetZ) / w;
        }

        /// <summary>The 16 elements row by row, as doubles (useDouble) or floats.</summary>
        public byte[] ToArray(bool useDouble)
        {
            using var ms = new MemoryStream();
            using var bw = new BinaryWriter(ms);
            foreach (var v in ToRows())
            {
                if (useDouble)
                    bw.Write(v);
                else
                    bw.Write((float)v);
            }
            return ms.ToArray();
        }

        /// <summary>Reads ToArray's form: 16 doubles, or 16 floats from a 64-byte array.</summary>
        public static XbimMatrix3D FromArray(byte[] array)
        {
            using var ms = new MemoryStream(array);
            using var br = new BinaryReader(ms);
            var useDouble = array.Length != 16 * sizeof(float);
            var v = new double[16];
            for (var i = 0; i < 16; i++)
                v[i] = useDouble ? br.ReadDouble() : br.ReadSingle();
            return new XbimMatrix3D(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]);
        }
    }
}
