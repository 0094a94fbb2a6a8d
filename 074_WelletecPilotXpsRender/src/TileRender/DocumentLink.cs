/*
 * Wraps a link read from a native document through RenderLibrary.load_link. It holds the link's
 * clickable rectangle, its URI text and a destination chosen by the returned kind. Kind 0 builds
 * an internal destination from the page number, page hint and view parameters. Any other kind,
 * including the -1 default left when the native code does not set it, yields an external
 * destination carrying the URI. WithPageOffset returns a copy whose internal destination is
 * shifted by a page offset; external links come back as the same instance.
 */
using System;
using System.Text;

namespace Welletec.Pilot.XpsRender.TileRender
{
    public class DocumentLink
    {
        public FZRectangle ActiveArea { get; }
        public DocumentLinkDestination Destination { get; }

        private string Uri { get; }

        internal unsafe DocumentLink(IntPtr docPtr, IntPtr linkPointer, int uriLength)
        {
            float x1 = 0f, x2 = 0f, y1 = 0f, y2 = 0f;

            // The native call fills this buffer with uriLength bytes. Any bytes it leaves as zero
            // decode to NUL characters at the end of the string.
            var uri = new byte[uriLength];
            int kind = -1;
            int pageNo = -1;

            float px = 0f, py = 0f, pz = 0f, pw = 0f, ph = 0f;
            int pageHint = -1;
            int paramKind = -1;

            string uriStr;
            // Pins the buffer so its address stays valid for the length of the native call.
            fixed(byte* uriBytes=uri)
            RenderLibrary.load_link(docPtr, linkPointer, uriLength, ref x1, ref y1, ref x2, ref y2, new IntPtr(uriBytes), ref kind, ref pageNo, ref px, ref py, ref pz, ref pw, ref ph, ref paramKind, ref pageHint);

            ActiveArea = new FZRectangle(x1, y1, x2, y2);
            uriStr = Encoding.UTF8.GetString(uri);
            Uri = uriStr;

            if (kind == 0)
                Destination = new DocumentInternalLinkDestination(docPtr, pageHint, paramKind, px, py, pz, pw, ph, pageNo);
            else
                Destination = new DocumentExternalLinkDestination(this, uriStr);
        }

        private DocumentLink(FZRectangle activeArea, string uri, DocumentLinkDestination destination)
        {
            ActiveArea = activeArea;
            Uri = uri;
            Destination = destination;
        }

        /// <summary>
        /// Keeps the same area and URI and changes only the destination.
        /// </summary>
        internal DocumentLink WithPageOffset(int offset)
        {
            if (!(Destination is DocumentInternalLinkDestination internalDest))
                return this;

            return new DocumentLink(ActiveArea, Uri, internalDest.WithPageOffset(offset));
        }
    }

    public abstract class DocumentLinkDestination
    {
        public enum DestinationType
        {
            Internal,
            External,
            SetOCGState
        };
        public abstract DestinationType Type { get; }
    }

    public class DocumentExternalLinkDestination : DocumentLinkDestination
    {
        public string Uri { get; }

        public override DestinationType Type => DestinationType.External;
        internal DocumentExternalLinkDestination(DocumentLink ownerLink, string uri)
        {
            Uri = uri;
        }
    }
}
