/*
 * Supplies the PDF behaviour behind IDocumentStrategy. It builds tile managers over the context's
 * streams using the stored password, returns a bookmark loader that flattens the renderer's
 * outline, and creates a password-aware divider. The signature and annotation layers are not
 * copies of the PDF: they are new streams filled from XpsWriter.GetEmptyXps with an empty size
 * list. Page rotation writes the original stream to temporary files, calls a native routine, then
 * writes the result back into the same stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender
{
    public class PdfDocumentStrategy : IDocumentStrategy
    {
        /// <summary>
        /// Given to every TilesManager and to PdfDivider; null when the constructor is called
        /// without an argument.
        /// </summary>
        private readonly string _password;

        public PdfDocumentStrategy(string password = null)
        {
            _password = password;
        }

        public DocumentKind DocumentKind => DocumentKind.Pdf;

        public bool SupportsEmbeddedSignatures { get { return false; } }
        public bool SupportsBarcodeOrLabels { get { return false; } }
        public bool SupportsInjections { get { return false; } }
        public bool SupportsVectorPrinting { get { return false; } }
        public bool SupportsCompare => true;

        public ITilesManager CreateTilesManager(DocumentContext context, DocumentUsageArea usageArea, int[] filteredPageIndices)
        {
            return new TilesManager(context.GetStream(usageArea), DocumentKind, filteredPageIndices, true, true, _password);
        }

        public ITilesManager CreatePrintTilesManager(Stream printedStream)
        {
            // Print managers get no page filter and false as the third flag, unlike viewing
            // managers. PreparePrintColors runs before the manager is returned.
            var result = new TilesManager(printedStream, DocumentKind, null, false, true, _password);
            result.PreparePrintColors();

            return result;
        }

        public IBookmarkLoader GetBookmarkLoader()
        {
            return new NativeBookmarkLoader();
        }

        public IXpsDivider GetXpsDivider(DocumentContext context, IContextThreadDispatcher dispatcher)
        {
            return new PdfDivider(context, dispatcher, _password);
        }

        public RegistrableStream CreateDefaultSignatureStream(DocumentContext context)
        {
            var stream = context.CreateStream(DocumentUsageArea.Signatures);
            var sizes = new List<System.Windows.Size>();

            using (var emptyXpsStream = XpsWriter.GetEmptyXps(sizes))
                emptyXpsStream.CopyTo(stream);

            // The copy leaves the stream at its end, so it is rewound before callers read it.
            stream.Position = 0;
            return stream;
        }

        public RegistrableStream CreateDefaultAnnotationsStream(DocumentContext context)
        {
            var stream = context.CreateStream(DocumentUsageArea.Annotations);
            var sizes = new List<System.Windows.Size>();

            using (var emptyXpsStream = XpsWriter.GetEmptyXps(sizes))
                emptyXpsStream.CopyTo(stream);

            stream.Position = 0;
            return stream;
        }

        public void RotatePage(DocumentContext context, int pageNumber, bool isClockwise)
        {
            var sourceStream = context.ModifyStream(DocumentUsageArea.Original);
            // The native rotator works on file paths, so the stream is first written to a uniquely
            // named temporary file.
            var sourcePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
            using (var fileStream = File.Create(sourcePath))
                sourceStream.CopyTo(fileStream);

            // ChangeExtension replaces ".pdf", so "abc.pdf" becomes "abc.rotated.pdf" in the same
            // folder.
            var destinationPath = Path.ChangeExtension(sourcePath, "rotated.pdf");

            using (var source = new Utf8EncodedString(sourcePath))
            using (var destination = new Utf8EncodedString(destinationPath))
            {
                // Paths go to the native call as UTF-8 encoded strings. Clockwise maps to +90 and
                // counter-clockwise to -90. Any nonzero return code counts as failure.
                var retCode = RenderLibrary.rotate_page(
                    source.Address,
                    destination.Address,
                    pageNumber,
                    isClockwise ? 90 : -90);

                // The input copy is deleted before the return code is checked, so it is removed
                // whether rotation succeeded or not.
                FileHelper.DeleteFile(sourcePath);
                if (retCode != 0)
                    throw new RenderException("Unable to rotate PDF document page");
            }

            // Truncating first stops bytes from a longer original trailing the rotated content.
            // Register is called only after the new bytes are written.
            sourceStream.SetLength(0);

            using (var rotatedStream = File.OpenRead(destinationPath))
                rotatedStream.CopyTo(sourceStream);
            sourceStream.Register();

            FileHelper.DeleteFile(destinationPath);
        }

        private class NativeBookmarkLoader : IBookmarkLoader
        {
            public List<Bookmark> LoadBookmarks(DocumentContext context, ITilesManager tilesManager, CancellationToken token)
            {
                if (tilesManager == null)
                    return new List<Bookmark>();

                var outline = tilesManager.GetOutline();
                var bookmarks = new List<Bookmark>();
                foreach (var outlineItem in outline.Items)
                    FillBookmarkList(bookmarks, outlineItem, 1);

                return bookmarks;
            }

            /// <summary>
            /// Depth-first pre-order walk: each item is added before its children, which get level
            /// + 1, so top-level items are level 1. The title fills both text arguments, and Page
            /// is shifted by one, so Page 0 becomes 1.
            /// </summary>
            private void FillBookmarkList(List<Bookmark> bookmarks, OutlineItem item, int level)
            {
                bookmarks.Add(new Bookmark(item.Title, item.Title, item.Page + 1, level));
                foreach (var child in item.Children)
                    FillBookmarkList(bookmarks, child, level + 1);
            }
        }
    }
}
