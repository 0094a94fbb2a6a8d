/*
 * Adapts a FolderDocument to the document strategy interface. It reports the folder as PDF, with
 * embedded signatures, barcodes, injections, vector printing and comparison all turned off. It
 * hands out the folder-specific tile managers, bookmark loader and divider. Signature and
 * annotation streams are created as empty XPS packages with no pages. Page rotation is refused
 * because the folder is read only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Folder
{
    public class FolderDocumentStrategy : IDocumentStrategy
    {
        private readonly FolderDocument _document;

        public FolderDocumentStrategy(FolderDocument document)
        {
            _document = document;
        }

        public FolderDocument Document => _document;

        public DocumentKind DocumentKind => DocumentKind.Pdf;
        public bool SupportsEmbeddedSignatures => false;
        public bool SupportsBarcodeOrLabels => false;
        public bool SupportsInjections => false;
        public bool SupportsVectorPrinting => false;
        public bool SupportsCompare => false;

        public ITilesManager CreateTilesManager(DocumentContext context, DocumentUsageArea usageArea, int[] filteredPageIndices)
        {
            // The context, usage area and filtered page indices are not used here. The false flag
            // separates this manager from the print one, which passes true.
            return new FolderTilesManager(_document, false);
        }

        public ITilesManager CreatePrintTilesManager(Stream printedStream)
        {
            // The printed stream is ignored, because the print manager renders from the folder
            // document itself.
            return new FolderTilesManager(_document, true);
        }

        public IBookmarkLoader GetBookmarkLoader()
        {
            return new FolderBookmarkLoader(_document);
        }

        public IXpsDivider GetXpsDivider(DocumentContext context, IContextThreadDispatcher dispatcher)
        {
            return new FolderDivider(context, _document, dispatcher);
        }

        public RegistrableStream CreateDefaultSignatureStream(DocumentContext context)
        {
            return CreateEmptyStream(context, DocumentUsageArea.Signatures);
        }

        public RegistrableStream CreateDefaultAnnotationsStream(DocumentContext context)
        {
            return CreateEmptyStream(context, DocumentUsageArea.Annotations);
        }

        public void RotatePage(DocumentContext context, int pageNumber, bool isClockwise)
        {
            throw new NotSupportedException("a folder is read only");
        }

        private static RegistrableStream CreateEmptyStream(DocumentContext context, DocumentUsageArea area)
        {
            var stream = context.CreateStream(area);
            // An empty size list yields an XPS package with no pages.
            using (var xpsStream = XpsWriter.GetEmptyXps(new List<Size>()))
            {
                xpsStream.CopyTo(stream);
            }
            // The stream is rewound after copying so the caller reads the package from its start.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Only the part holding global page 0 supplies bookmarks. With no parts, FindPart returns
        /// null and the list is empty.
        /// </summary>
        private class FolderBookmarkLoader : IBookmarkLoader
        {
            private readonly FolderDocument _document;

            public FolderBookmarkLoader(FolderDocument document)
            {
                _document = document;
            }

            public List<Bookmark> LoadBookmarks(DocumentContext context, ITilesManager tilesManager, System.Threading.CancellationToken token)
            {
                return FolderBookmarks.Of(_document.FindPart(0));
            }
        }
    }
}
