/*
 * Defines two ProtoGlyph kinds. TextProtoGlyph carries only a string and no geometry.
 * ComparisonProtoGlyph is built by Create from a ComparisonTextPage: each character's code point
 * is read from Characters at a stride of three, and its four quad corners from Quads at a stride
 * of eight. The corners are reduced to a bounding box, converted with DpiHelper.STextToDpi and
 * stored once per UTF-16 unit. ComputeDesignRect can then union the boxes for any index range of
 * Str.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.TileRender;
using Standard;

namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    public sealed class TextProtoGlyph : ProtoGlyph
    {
        public TextProtoGlyph(string str, Int32 pageNumber)
            : base(0, 0, str, pageNumber) { }

        public override Point Location => StartPoint;

        public override Int32 CharCount => Str.Length;

        /// <summary>
        /// Has no geometry, so the result is Rect.Empty for any range, valid or not.
        /// </summary>
        public override Rect ComputeDesignRect(Int32 startIndex, Int32 length)
        {
            return Rect.Empty;
        }

        public override string ToString()
        {
            return Str;
        }
    }

    public sealed class ComparisonProtoGlyph : ProtoGlyph
    {
        // The letter's quad projected onto the page, in design units, for every UTF-16 unit of
        // Str in order. A supplementary-plane character contributes its quad twice, once per
        // surrogate half.
        private readonly Rect[] _utf16Rects;

        /// <summary>
        /// The glyph's start point is taken from the first rect. A Create call with length 0 leaves
        /// rects empty, so rects[0] throws here.
        /// </summary>
        private ComparisonProtoGlyph(string text, Rect[] rects, Int32 pageNumber)
            : base(rects[0].X, rects[0].Y, text, pageNumber)
        {
            _utf16Rects = rects;
        }

        public override Point Location => StartPoint;

        public override Int32 CharCount => Str.Length;

        /// <summary>
        /// Builds a glyph from the characters [start, start+length) of the page, each carrying the
        /// bounding rectangle of its own quad.
        /// </summary>
        public static ComparisonProtoGlyph Create(ComparisonTextPage page, Int32 start, Int32 length, Int32 pageNumber)
        {
            var text = new System.Text.StringBuilder();
            var rects = new System.Collections.Generic.List<Rect>();

            for (int i = start; i < start + length; i++)
            {
                // Only the first of the three values stored per character is read, as its code
                // point.
                var codePoint = page.Characters[i * 3];

                // Invalid code points and lone surrogates become the replacement character.
                if (codePoint < 0 || codePoint > 0x10FFFF || codePoint >= 0xD800 && codePoint <= 0xDFFF)
                {
                    codePoint = 0xFFFD;
                }

                var letter = char.ConvertFromUtf32(codePoint);

                var minX = float.PositiveInfinity;
                var minY = float.PositiveInfinity;
                var maxX = float.NegativeInfinity;
                var maxY = float.NegativeInfinity;

                // Each character has four corner points of two floats each. Taking the min and max
                // over them gives the axis-aligned box of a possibly rotated quad.
                for (int k = 0; k < 4; k++)
                {
                    var x = page.Quads[i * 8 + k * 2];
                    var y = page.Quads[i * 8 + k * 2 + 1];
                    minX = Math.Min(minX, x);
                    minY = Math.Min(minY, y);
                    maxX = Math.Max(maxX, x);
                    maxY = Math.Max(maxY, y);
                }

                var rect = new Rect(
                    new Point(DpiHelper.STextToDpi(minX), DpiHelper.STextToDpi(minY)),
                    new Point(DpiHelper.STextToDpi(maxX), DpiHelper.STextToDpi(maxY)));

                text.Append(letter);
                // One rect is added per UTF-16 unit, so indices into Str and _utf16Rects stay
                // aligned. For example, code point 0x1F600 becomes two chars and two copies of the
                // same rect.
                for (int j = 0; j < letter.Length; j++) rects.Add(rect);
            }

            return new ComparisonProtoGlyph(text.ToString(), rects.ToArray(), pageNumber);
        }

        public override Rect ComputeDesignRect(Int32 startIndex, Int32 length)
        {
            // Comparing startIndex with Length - length avoids computing startIndex + length,
            // which could overflow. For example, with 5 rects, start 3 and length 3: 3 > 2, so it
            // throws.
            if (startIndex < 0 || length < 0 || startIndex > _utf16Rects.Length - length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Starting from Rect.Empty means a length of 0 returns Rect.Empty, while the first
            // union simply yields that unit's rect.
            var rect = Rect.Empty;
            for (var i = startIndex; i < startIndex + length; ++i)
            {
                rect.Union(_utf16Rects[i]);
            }
            return rect;
        }
    }
}
