/*
 * Builds a read-only tree of outline entries from a document's native outline. The Outline
 * constructor loads the native outline and walks it with OutlineItem.TraverseOutline. It copies
 * every entry into managed objects, and only then drops the native outline. Each native entry is
 * read as an FZOutline: its next pointer moves the walk to the next sibling, and its down pointer
 * leads to the children, which are read recursively. Titles and URIs are decoded as
 * zero-terminated UTF-8.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class Outline : IReadOnlyList<OutlineItem>
    {
        public IReadOnlyList<OutlineItem> Items { get; }

        /// <summary>
        /// Wraps an already built list as given, for example one made from managed OutlineItem
        /// instances.
        /// </summary>
        internal Outline(IReadOnlyList<OutlineItem> items)
        {
            Items = items;
        }

        internal Outline(NativeDocument document)
        {
            var outline = RenderLibrary.load_outline(document.DocPtr);
            if (outline != IntPtr.Zero)
            {
                // ToArray finishes the lazy traversal before drop_outline releases the native
                // nodes; a later enumeration would read nodes that were already dropped.
                Items = OutlineItem.TraverseOutline(outline).ToArray();
                RenderLibrary.drop_outline(document.DocPtr, outline);
            }
            else{
                // With no native outline the list is empty, never null.
                Items =Array.Empty<OutlineItem>();
            }
        }

        public int Count => Items.Count;

        public OutlineItem this[int index] => Items[index];

        public IEnumerator<OutlineItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class OutlineItem
    {
        private readonly PointF _point;

        public string Title { get; }
        public string Uri { get; }
        public int Chapter { get; }
        public int Page { get; }
        public PointF Location => _point;
        public IReadOnlyList<OutlineItem> Children { get; }

        /// <summary>
        /// Counts bytes up to the first zero byte; the pointer must point to a zero-terminated
        /// buffer.
        /// </summary>
        private static unsafe int Strlen(byte* stringAddress)
        {
            var initialPointer = stringAddress;
            while (*stringAddress != 0)
            {
                ++stringAddress;
            }
            return (int)(stringAddress - initialPointer);
        }

        private static unsafe string PtrToStringUtf8(byte* stringAddress)
        {
            return Encoding.UTF8.GetString(stringAddress, Strlen(stringAddress));
        }

        /// <summary>
        /// Builds an entry that has no native source: Uri is null, Chapter is 0 and Location is the
        /// origin.
        /// </summary>
        internal OutlineItem(string title, int page, IReadOnlyList<OutlineItem> children)
        {
            Title = title;
            Page = page;
            Children = children;
            Uri = null;
            Chapter = 0;
            _point = new PointF();
        }

        /// <summary>
        /// Reads one native entry and returns its next sibling through next, so TraverseOutline can
        /// go on along the chain. Children are read eagerly here, which recurses down the whole
        /// subtree.
        /// </summary>
        private unsafe OutlineItem(IntPtr nativeOutlineItem, out IntPtr next)
        {
            var outlineItem = Marshal.PtrToStructure<FZOutline>(nativeOutlineItem);

            // A null native pointer gives a null Title or Uri, not an empty string.
            string title = outlineItem.title == IntPtr.Zero ? null : PtrToStringUtf8((byte*)outlineItem.title.ToPointer());
            string uri = outlineItem.uri == IntPtr.Zero ? null : PtrToStringUtf8((byte*)outlineItem.uri.ToPointer());
                
            Title = title;
            Uri = uri;
            Chapter = outlineItem.chapter;
            Page = outlineItem.page;
            _point = new PointF(outlineItem.x, outlineItem.y);
            next = outlineItem.next;
            Children = outlineItem.down != IntPtr.Zero ? TraverseOutline(outlineItem.down).ToArray() : Array.Empty<OutlineItem>();
        }

        /// <summary>
        /// Lazy: each entry is read only when the caller asks for it, and the walk stops at the
        /// first null next pointer. A zero start pointer yields nothing.
        /// </summary>
        internal static IEnumerable<OutlineItem> TraverseOutline(IntPtr firstOutlineItem)
        {
            var current = firstOutlineItem;
            while (current != IntPtr.Zero)
            {
                var item = new OutlineItem(current, out IntPtr next);
                yield return item;
                current = next;
            }
        }
    }
}
