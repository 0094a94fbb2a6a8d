/*
 * Describes an immutable rectangle by its corner and size: Left and Top return the corner, while
 * Right, Bottom and Center are computed on each read. Equality compares the four floats exactly.
 */
using System;
using System.Globalization;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// A rectangle in page units given by its corner (X, Y) and its size.
    /// </summary>
    public struct MarkupRect : IEquatable<MarkupRect>
    {
        public MarkupRect(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; }

        public float Y { get; }

        public float Width { get; }

        public float Height { get; }

        /// <summary>
        /// The centre lies halfway across: X 10 with Width 4 gives a centre X of 12.
        /// </summary>
        public MarkupPoint Center => new MarkupPoint(X + Width / 2f, Y + Height / 2f);

        public float Left => X;

        public float Top => Y;

        /// <summary>
        /// Sizes are not checked, so a negative Width puts Right to the left of Left.
        /// </summary>
        public float Right => X + Width;

        public float Bottom => Y + Height;

        public bool Equals(MarkupRect other)
        {
            // float.Equals is exact, with no tolerance, and treats NaN as equal to NaN.
            return X.Equals(other.X) && Y.Equals(other.Y) && Width.Equals(other.Width) && Height.Equals(other.Height);
        }

        public override bool Equals(object obj)
        {
            return obj is MarkupRect other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = X.GetHashCode();
                hashCode = (hashCode * 397) ^ Y.GetHashCode();
                hashCode = (hashCode * 397) ^ Width.GetHashCode();
                hashCode = (hashCode * 397) ^ Height.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // The invariant culture keeps the decimal point a dot, giving text such as (1.5, 2,
            // 3x4).
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}x{3})", X, Y, Width, Height);
        }
    }
}
