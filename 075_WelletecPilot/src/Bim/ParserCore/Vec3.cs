using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>Точка или вектор сетки (float).</summary>
    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;

        public Vec3(double x, double y, double z)
        {
            X = (float)x;
            Y = (float)y;
            Z = (float)z;
        }

        public double Length => Math.Sqrt((double)X * X + (double)Y * Y + (double)Z * Z);

        /// <summary>Приводит вектор к единичной длине; нулевой вектор не меняется.</summary>
        public static void Normalize(ref Vec3 v)
        {
            var length = v.Length;
            if (length <= 0)
                return;
            v.X = (float)(v.X / length);
            v.Y = (float)(v.Y / length);
            v.Z = (float)(v.Z / length);
        }

        public static double Dot(ref Vec3 u, ref Vec3 v) => (double)u.X * v.X + (double)u.Y * v.Y + (double)u.Z * v.Z;

        /// <summary>Угол между векторами в радианах (0..pi); с нулевым вектором угол 0.</summary>
        public static double Angle(ref Vec3 u, ref Vec3 v)
        {
            var lengths = u.Length * v.Length;
            if (lengths <= 0)
                return 0;
            var cos = Dot(ref u, ref v) / lengths;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public override string ToString() => $"{X}, {Y}, {Z}";
    }

    /// <summary>
    /// Сравнивает точки с заданной точностью: координаты сводятся к сетке с шагом precision,
    /// точки в одной ячейке равны (и имеют один хэш).
    /// </summary>
    public class BimVec3EqualityComparer : IEqualityComparer<Vec3>
    {
        private readonly double _precision;

        public BimVec3EqualityComparer(double precision)
        {
            _precision = precision > 0 ? precision : double.Epsilon;
        }

        private (long, long, long) Cell(Vec3 v) =>
            ((long)Math.Round(v.X / _precision), (long)Math.Round(v.Y / _precision), (long)Math.Round(v.Z / _precision));

        public bool Equals(Vec3 a, Vec3 b) => Cell(a) == Cell(b);

        public int GetHashCode(Vec3 v) => Cell(v).GetHashCode();
    }
}
