/*
 * Describes one document kind: flags for embedded signatures, barcodes or labels, injections,
 * vector printing and comparison. It also creates the parts that kind needs, including tiles
 * managers for display and printing, a bookmark loader, a divider, default signature and
 * annotation streams, and page rotation in a chosen direction.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender
{
    public interface IDocumentStrategy
    {
        DocumentKind DocumentKind { get; }
        bool SupportsEmbeddedSignatures { get; }
        bool SupportsBarcodeOrLabels { get; }
        bool SupportsInjections { get; }
        bool SupportsVectorPrinting { get; }
        bool SupportsCompare { get; }

        /// <summary>
        /// The filtered page index array is passed through to the tiles manager it creates.
        /// </summary>
        ITilesManager CreateTilesManager(DocumentContext context, DocumentUsageArea usageArea, int[] filteredPageIndices);
        ITilesManager CreatePrintTilesManager(Stream printedStream);
        IBookmarkLoader GetBookmarkLoader();
        IXpsDivider GetXpsDivider(DocumentContext context, IContextThreadDispatcher dispatcher);
        RegistrableStream CreateDefaultSignatureStream(DocumentContext context);
        RegistrableStream CreateDefaultAnnotationsStream(DocumentContext context);
        void RotatePage(DocumentContext context, int pageNumber, bool isClockwise);
    }
}
