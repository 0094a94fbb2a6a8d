/*
 * Gives one text line's characters as a read-only list, loaded from the native engine on first
 * access and then cached. Count, the indexer, enumeration, Text and ToString all go through Chars,
 * so any of them triggers the load. A line built with only a bounding box starts with an empty
 * array and never calls native code. Each character is built from the code, colour, origin, size
 * and four corners the engine reports for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// One line of a structured text block. A text line reads its characters from the native line
    /// (get_stext_chars, then get_stext_char for each) the first time they are asked for; the
    /// pointer is only valid while the native page lives. An image block's line has no characters.
    /// </summary>
    public class STextLine : IReadOnlyList<STextChar>
    {
        /// <summary>
        /// The native writing modes: horizontal or vertical text.
        /// </summary>
        public enum WritingModes
        {
            Horizontal = 0,
            Vertical = 1
        }

        private readonly IntPtr _linePointer;
        private readonly int _charCount;
        /// <summary>
        /// Null until the first access on a native line, and still null if loading throws, so the
        /// next access tries again.
        /// </summary>
        private STextChar[] _chars;

        public WritingModes WritingMode { get; }

        public Point2D Origin { get; }

        public FZRectangle BoundingBox { get; }

        internal STextLine(IntPtr linePointer, WritingModes writingMode, Point2D origin, FZRectangle boundingBox, int charCount)
        {
            _linePointer = linePointer;
            WritingMode = writingMode;
            Origin = origin;
            BoundingBox = boundingBox;
            _charCount = charCount;
        }

        /// <summary>
        /// Image line: there is no native pointer, and the empty array set here keeps LoadChars
        /// from ever running.
        /// </summary>
        internal STextLine(FZRectangle boundingBox)
        {
            BoundingBox = boundingBox;
            _chars = new STextChar[0];
        }

        public int Count => Chars.Length;

        public STextChar this[int index] => Chars[index];

        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var c in Chars)
                    sb.Append(c.Character);
                return sb.ToString();
            }
        }

        private STextChar[] Chars
        {
            get
            {
                if (_chars == null)
                    _chars = LoadChars();
                return _chars;
            }
        }

        private STextChar[] LoadChars()
        {
            var charPointers = new IntPtr[_charCount];
            // The pointer array is pinned so the engine can write one native character pointer
            // into each slot; the pin is released in the finally block whether or not reading
            // succeeds.
            var handle = GCHandle.Alloc(charPointers, GCHandleType.Pinned);
            try
            {
                if (RenderLibrary.get_stext_chars(_linePointer, handle.AddrOfPinnedObject()) != 0)
                    throw new InvalidOperationException("Error while getting stext chars");

                var chars = new STextChar[_charCount];
                for (var i = 0; i < _charCount; i++)
                {
                    // Every ref value starts at -1 before the call; a non-zero return throws, so
                    // the placeholders are never used to build a character.
                    int c = -1, color = -1;
                    float ox = -1f, oy = -1f, size = -1f;
                    float llx = -1f, lly = -1f, ulx = -1f, uly = -1f, urx = -1f, ury = -1f, lrx = -1f, lry = -1f;
                    if (RenderLibrary.get_stext_char(charPointers[i], ref c, ref color, ref ox, ref oy, ref size,
                            ref llx, ref lly, ref ulx, ref uly, ref urx, ref ury, ref lrx, ref lry) != 0)
                        throw new InvalidOperationException("Error while getting stext char");

                    // Corners go in the order lower-left, upper-left, upper-right, lower-right,
                    // matching the ll, ul, ur and lr values the engine returns.
                    var quad = new Quad2D(new Point2D(llx, lly), new Point2D(ulx, uly), new Point2D(urx, ury), new Point2D(lrx, lry));
                    chars[i] = new STextChar(c, color, new Point2D(ox, oy), quad, size);
                }
                return chars;
            }
            finally
            {
                handle.Free();
            }
        }

        public IEnumerator<STextChar> GetEnumerator()
        {
            return ((IEnumerable<STextChar>)Chars).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
