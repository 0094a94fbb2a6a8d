using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class STextChar
    {
        public int CodePoint { get; }
        public string Character { get; }
        public int Color { get; }
        public Point2D Origin { get; }
        public Quad2D BoundingQuad { get; }
        public float Size { get; }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a code point that is not a valid scalar value,
        /// such as a lone surrogate.
        /// </summary>
        internal STextChar(int codePoint, int color, Point2D origin, Quad2D boundingQuad, float size)
        {
            CodePoint = codePoint;
            // Code points above U+FFFF become a two-char surrogate pair, so Character.Length can
            // be 2.
            Character = char.ConvertFromUtf32(codePoint);
            Color = color;
            Origin = origin;
            BoundingQuad = boundingQuad;
            Size = size;
        }

        public override string ToString()
        {
            return Character;
        }
    }
}
