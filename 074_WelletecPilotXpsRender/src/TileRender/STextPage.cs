/*
 * Reads a page's structured text blocks eagerly in the constructor, while lines load their
 * characters lazily. The engine fills a pinned array with one pointer per block, STextBlock.Create
 * turns each pointer into a managed block or null, and the nulls are dropped. Count can therefore
 * be less than blockCount, and indexes refer to the kept blocks only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// The structured text of a page (open_stext_page gives the pointer and the block count):
    /// its text and image blocks in reading order; blocks of other kinds are skipped.
    /// </summary>
    public class STextPage : IReadOnlyList<STextBlock>
    {
        private readonly STextBlock[] _blocks;

        internal STextPage(IntPtr sTextPagePointer, int blockCount)
        {
            var blockPointers = new IntPtr[blockCount];
            var handle = GCHandle.Alloc(blockPointers, GCHandleType.Pinned);
            try
            {
                // A non-zero result throws before any block is built, and the finally block still
                // frees the pin.
                if (RenderLibrary.get_stext_blocks(sTextPagePointer, handle.AddrOfPinnedObject()) != 0)
                    throw new InvalidOperationException("Error while getting stext blocks");

                _blocks = blockPointers.Select(STextBlock.Create).Where(b => b != null).ToArray();
            }
            finally
            {
                handle.Free();
            }
        }

        public int Count => _blocks.Length;

        public STextBlock this[int index] => _blocks[index];

        public IEnumerator<STextBlock> GetEnumerator()
        {
            return ((IEnumerable<STextBlock>)_blocks).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Only paragraph blocks add text, and they are appended with no separator between
            // them.
            foreach (var block in _blocks.OfType<STextParagraph>())
                sb.Append(block);
            return sb.ToString();
        }
    }
}
