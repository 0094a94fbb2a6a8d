/*
 * Abstract base for blocks read from the native structured-text result, each exposing its lines as
 * a read-only list. The static factory asks the render library for a block's type code, bounds and
 * first line pointer, then builds the matching subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public abstract class STextBlock : IReadOnlyList<STextLine>
    {
        public enum Types
        {
            Text,
            Image,
            Struct,
            Vector,
            Grid
        }

        public abstract Types Type { get; }

        public FZRectangle BoundingBox { get; }

        public abstract int Count { get; }

        public abstract STextLine this[int index] { get; }

        public abstract IEnumerator<STextLine> GetEnumerator();

        internal static STextBlock Create(IntPtr blockPointer)
        {
            int type = -1;
            float x0 = -1f, y0 = -1f, x1 = -1f, y1 = -1f;
            // The -1 values only stand until the native call fills them; a non-zero return throws
            // before any is used.
            int firstLinePointer = -1;

            if (RenderLibrary.get_stext_block(blockPointer, ref type, ref x0, ref y0, ref x1, ref y1, ref firstLinePointer) != 0)
            {
                throw new InvalidOperationException("Error while getting stext block");
            }

            var rect = new FZRectangle(x0, y0, x1, y1);
            var t = (Types)type;
            switch (t)
            {
                // Text blocks keep the native block pointer and first line pointer so the
                // paragraph can read its lines from them.
                case Types.Text: return new STextParagraph(rect, blockPointer, firstLinePointer);
                case Types.Image: return new ImageSTextBlock(rect);
            }

            // Struct, Vector and Grid blocks, and unknown type codes, produce null, so callers
            // have to skip null entries.
            return null;
        }

        /// <summary>
        /// Leaves BoundingBox at its default of all zeros.
        /// </summary>
        internal STextBlock()
        {
        }

        internal STextBlock(FZRectangle boundingBox)
        {
            BoundingBox = boundingBox;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
