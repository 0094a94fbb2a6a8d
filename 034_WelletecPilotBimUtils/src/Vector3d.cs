/*
 * A small value type for 3D points and offsets, with addition, subtraction and scaling done per
 * component; each operator returns a new vector.
 */
namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// A 3D vector of doubles; stored as JSON in model part attributes (localOriginCompensation).
    /// </summary>
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3d operator *(Vector3d a, double scale) => new Vector3d(a.X * scale, a.Y * scale, a.Z * scale);

        /// <summary>
        /// Components are compared exactly, so (0.1 + 0.2, 0, 0) differs from (0.3, 0, 0); Equals
        /// and GetHashCode use the same three components.
        /// </summary>
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;

        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3d other && this == other;

        public override int GetHashCode() => System.HashCode.Combine(X, Y, Z);

        /// <summary>
        /// Interpolation formats the doubles with the current culture, so the decimal separator
        /// follows it.
        /// </summary>
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
