/*
 * Supplies the XPS behaviour behind IDocumentStrategy. All feature flags are true, tile managers
 * are built without a password, and bookmarks, page splitting and rotation are handed to
 * XPS-specific helpers. Unlike the PDF strategy, the signature and annotation layers start as
 * copies of existing document content rather than an empty XPS.
 */
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Render;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender
{
    public class XpsDocumentStrategy : IDocumentStrategy
    {
        public DocumentKind DocumentKind => DocumentKind.Xps;

        public bool SupportsEmbeddedSignatures { get { return true; } }
        public bool SupportsBarcodeOrLabels { get { return true; } }
        public bool SupportsInjections { get { return true; } }
        public bool SupportsVectorPrinting { get { return true; } }
        public bool SupportsCompare => true;

        public ITilesManager CreateTilesManager(DocumentContext context, DocumentUsageArea usageArea, int[] filteredPageIndices)
        {
            return new TilesManager(context.GetStream(usageArea), DocumentKind, filteredPageIndices, true, true, null);
        }

        /// <summary>
        /// Unlike the PDF strategy, no PreparePrintColors call is made here.
        /// </summary>
        public ITilesManager CreatePrintTilesManager(Stream printedStream)
        {
            return new TilesManager(printedStream, DocumentKind, null, false, true, null);
        }

        public IBookmarkLoader GetBookmarkLoader()
        {
            return new XpsBookmarkLoader();
        }

        public IXpsDivider GetXpsDivider(DocumentContext context, IContextThreadDispatcher dispatcher)
        {
            return new XpsDivider(context, dispatcher);
        }

        public RegistrableStream CreateDefaultSignatureStream(DocumentContext context)
        {
            var streamWrapper = context.CreateStream(DocumentUsageArea.Signatures);
            // The signature layer starts as a byte copy of the original document.
            context.GetStream(DocumentUsageArea.Original).CopyTo(streamWrapper);

            return streamWrapper;
        }

        public RegistrableStream CreateDefaultAnnotationsStream(DocumentContext context)
        {
            // The text-only stream is used when the context has one; a null result falls back to
            // the original document.
            var readableStream = context.GetStream(DocumentUsageArea.TextOnly);
            if (readableStream == null)
                readableStream = context.GetStream(DocumentUsageArea.Original);

            var streamWrapper = context.CreateStream(DocumentUsageArea.Annotations);
            readableStream.CopyTo(streamWrapper);

            return streamWrapper;
        }

        public void RotatePage(DocumentContext context, int pageNumber, bool isClockwise)
        {
            // Rotation is handed entirely to XpsRotator.RotateAndSave with the same context, page
            // number and direction.
            XpsRotator.RotateAndSave(context, pageNumber, isClockwise);
        }
    }
}
