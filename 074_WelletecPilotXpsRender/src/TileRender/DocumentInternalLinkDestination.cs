/*
 * Holds the target of a link inside the document: a chapter, a page, a rectangle, a zoom and a fit
 * mode. The internal constructor gets the page number from the native library, using the document
 * handle, the chapter and the page. WithPageOffset copies every other value into a new instance
 * with the page number shifted and leaves the original unchanged.
 */
using System;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class DocumentInternalLinkDestination : DocumentLinkDestination
    {
        public override DestinationType Type => DestinationType.Internal;
        public int Chapter { get; }
        public int PageNumber { get; }
        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }
        public float Zoom { get; }
        public InternalDestinationType InternalType { get; }

        internal DocumentInternalLinkDestination(IntPtr docPtr, int page, int chapter, float x, float y, float w, float h, float zoom, int type)
        {
            // The stored page number is not the raw page argument but the library's answer for
            // this chapter and page, so docPtr must still be an open document when the destination
            // is built.
            PageNumber = RenderLibrary.get_page_number(docPtr, chapter, page);
            Chapter = chapter;
            X = x;
            Y = y;
            Width = w;
            Height = h;
            Zoom = zoom;
            // The native integer is cast as is; a value past XYZoom stays an unnamed enum value
            // rather than throwing.
            InternalType = (InternalDestinationType) type;
        }

        private DocumentInternalLinkDestination(DocumentInternalLinkDestination source, int pageNumber)
        {
            PageNumber = pageNumber;
            Chapter = source.Chapter;
            X = source.X;
            Y = source.Y;
            Width = source.Width;
            Height = source.Height;
            Zoom = source.Zoom;
            InternalType = source.InternalType;
        }

        /// <summary>
        /// Example: a destination on page 3 with offset 10 gives a copy on page 13, with Chapter
        /// and the rectangle unchanged.
        /// </summary>
        internal DocumentInternalLinkDestination WithPageOffset(int offset)
        {
            return new DocumentInternalLinkDestination(this, PageNumber + offset);
        }

        public enum InternalDestinationType
        {
            Fit,
            FitBoundingBox,
            FitWidth,
            FitBoundingBoxWidth,
            FitHeight,
            FitBoundingBoxHeight,
            FitRectangle,
            XYZoom
        }
    }
    
}
