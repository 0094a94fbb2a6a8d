/*
 * Represents an image block of structured text as a block holding exactly one line that spans the
 * block's bounding box. Callers can then walk images the same way as text paragraphs.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class ImageSTextBlock : STextBlock
    {
        private readonly STextLine _line;

        public override Types Type => Types.Image;

        public override int Count => 1;

        public override STextLine this[int index]
        {
            get
            {
                if (index == 0)
                {
                    return _line;
                }

                // Any index other than zero, negatives included, throws.
                throw new System.IndexOutOfRangeException("A structured text block containing an image only has one line!");
            }
        }

        internal ImageSTextBlock(FZRectangle boundingBox) : base(boundingBox)
        {
            _line = new STextLine(BoundingBox);
        }

        public override IEnumerator<STextLine> GetEnumerator()
        {
            // Wraps the single line in a one-element array to reuse the array's enumerator.
            var lines = new[] { _line };
            return ((IReadOnlyList<STextLine>) lines).GetEnumerator();
        }
    }
}
