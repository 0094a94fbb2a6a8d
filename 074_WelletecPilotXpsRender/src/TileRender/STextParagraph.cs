using System;
using System.Runtime.InteropServices;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class STextParagraph : STextBlock
    {
        public override Types Type => Types.Text;
        public STextLine[] Lines { get; }

        public override int Count => Lines.Length;

        public override STextLine this[int index] => Lines[index];

        internal STextParagraph(FZRectangle boundingBox, IntPtr blockPointer, int lineCount)
            : base(boundingBox)
        {
            // One slot per line; the native call fills this array with line pointers, so its
            // length must equal lineCount.
            IntPtr[] lptr = new IntPtr[lineCount];
            // Pinned so the array cannot move while native code writes into it through the raw
            // address.
            GCHandle linesHandle = GCHandle.Alloc(lptr, GCHandleType.Pinned);

            try
            {
                // A nonzero return means failure; the finally block still frees the pin.
                if (RenderLibrary.get_stext_lines(blockPointer, linesHandle.AddrOfPinnedObject()) != 0)
                {
                    throw new InvalidOperationException("Error while getting stext lines");
                }

                Lines = new STextLine[lineCount];

                for (int i = 0; i < lineCount; ++i)
                {
                    // Sentinel values; they are overwritten by the native call on success and
                    // never read after a failure, which throws.
                    int wmode = -1;
                    float x0 = -1.0f, y0 = -1.0f, x1 = -1.0f, y1 = -1.0f;
                    float ox = -1.0f, oy = -1.0f;
                    int lineLength = -1;

                    if (RenderLibrary.get_stext_line(lptr[i], ref wmode, ref x0, ref y0, ref x1, ref y1, ref ox, ref oy, ref lineLength) != 0)
                    {
                        throw new InvalidOperationException("Error while getting stext line");
                    }

                    FZRectangle lineBoundingBox = new FZRectangle(x0, y0, x1, y1);
                    Point2D origin = new Point2D(ox,oy);

                    // The raw line pointer is handed on so the line can read its own characters;
                    // it is only valid while the native page lives.
                    Lines[i] = new STextLine(lptr[i], (STextLine.WritingModes)wmode, origin, lineBoundingBox, lineLength);
                }
            }
            finally
            {
                // Freed in every case, since a leaked pinned handle keeps the array fixed in the
                // heap.
                linesHandle.Free();
            }
        }

        public override System.Collections.Generic.IEnumerator<STextLine> GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<STextLine>)Lines).GetEnumerator();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Each line ends with a newline, including the last; an empty paragraph gives an empty
            // string.
            foreach (var line in this)
            {
                sb.AppendLine(line.Text);
            }

            return sb.ToString();
        }
    }
}
