using System;
using System.Globalization;

namespace Welletec.Pilot.DataClasses.Markups
{
    /// <summary>
    /// A point in page units. A point with NaN coordinates separates the strokes of an ink.
    /// </summary>
    public struct MarkupPoint : IEquatable<MarkupPoint>
    {
        public MarkupPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }

        public bool IsSeparator => float.IsNaN(X) || float.IsNaN(Y);

        /// <summary>
        /// float.Equals treats NaN as equal to NaN, so two separators compare equal.
        /// </summary>
        public bool Equals(MarkupPoint other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            return obj is MarkupPoint other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X.GetHashCode() * 397) ^ Y.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
    }
}
