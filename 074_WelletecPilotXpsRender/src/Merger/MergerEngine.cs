/*
 * Builds one merged document from a list of pages taken from several source files, writes it to a
 * new file in the temp folder, and returns its path, or null on failure. When every source is
 * XPS-like, pages are copied part by part into a new XPS package. Shared resources are copied and
 * renamed when names clash, each page is renamed with its destination number and may be rotated
 * and stamped with a page number, and the fixed document, document structure and link targets are
 * rebuilt for bookmarks. Otherwise a PDF is assembled with PdfSharp, and XPS sources are first
 * turned into image pages. MergeTwoDocumentsAsync adds or replaces one file's pages inside an
 * earlier merge result, using a FixedDocInfo record of which pages each file occupies, kept in the
 * package or in the PDF info dictionary. ApplyMergeSettings supplies the numbering and embedding
 * options that the compose paths read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.TileRender;
using PdfSharp.Drawing;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.XpsRender.Properties;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Merger
{
    /// <summary>
    /// All compose paths read the settings fields, the numbering font fields and the per-merge
    /// conflict map as instance state. ApplyMergeSettings has to run before a merge that numbers
    /// pages or relies on the embedding flags, otherwise those fields keep their defaults (null
    /// font, size 0, Standard strategy).
    /// </summary>
    public class MergerEngine
    {
        private readonly IProgressHandler _progressHandler;
        private readonly IExceptionListener _exceptionListener;
        private readonly IDocumentContentProvider _contentProvider;
        /// <summary>
        /// Filled by CopyPages for each source file: a map from a resource's original part URI to
        /// the URI it was copied under. HandleResourceConflict counts earlier files' entries to
        /// choose a numeric suffix.
        /// </summary>
        private Dictionary<IFileInfo, Dictionary<string, string>> _conflictedResources;
        /// <summary>
        /// Holds the numbering font bytes made by MergerHelper.CreateRequestedFont. They are
        /// written into the XPS package after all pages are copied and the stream is then disposed.
        /// </summary>
        private MemoryStream _fontFamilyStream;
        /// <summary>
        /// Part URI of the numbering font. Each numbering Glyphs element uses it as its FontUri,
        /// and each numbered page's relationship part gets a required-resource relationship with Id
        /// F0 pointing to it.
        /// </summary>
        private Uri _fontFamilyUri;
        /// <summary>
        /// Alignment and offsets are taken from the numbering settings, with the offsets converted
        /// from millimetres by MillimetreConverter.ToDpi. All four go to CountNumerationPosition
        /// for each numbered XPS page.
        /// </summary>
        private HorizontalAlignment _horizontalAlignment;
        private VerticalAlignment _verticalAlignment;
        private double _yOffset;
        private double _xOffset;
        private string _fontFamily;
        private int _fontSize;
        private readonly MergerHelper _mergerHelper;
        /// <summary>
        /// These three flags are combined by DefineXpsContentStrategy into the
        /// DocumentContentStrategy passed to the content provider when a source stream is opened.
        /// </summary>
        private bool _embedGraphicLayers;
        private bool _embedTextLabels;
        private bool _embedBarcodes;
        /// <summary>
        /// Passed unchanged to PdfNumerator for page numbers in the PDF path. The XPS path uses the
        /// separate font, size and offset fields instead.
        /// </summary>
        private INumerationSettings _numerationSettings;

        /// <summary>
        /// Metadata marker written on every FixedDocContent this class creates. Only contents
        /// carrying it are matched when a file's pages are replaced, and only they become top-level
        /// bookmarks in GetBookmarks.
        /// </summary>
        public const string PUBLISHED_BY_PILOT = "PUBLISHED_BY_PILOT";

        /// <summary>
        /// Relationship types kept when relationship parts are rewritten. Relationships of any
        /// other type are dropped from the copied package and page relationship parts.
        /// </summary>
        private readonly List<string> _defaultIncludedList = new List<string>
        {
            "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation",
            "http://schemas.microsoft.com/xps/2005/06/required-resource",
            "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation"
        };

        /// <summary>
        /// The progress handler may be null, because every use goes through the null-conditional
        /// operator. The exception listener is called directly in both catch blocks, so it has to
        /// be supplied.
        /// </summary>
        public MergerEngine(IProgressHandler progressHandler, IExceptionListener exceptionListener, IDocumentContentProvider contentProvider)
        {
            _progressHandler = progressHandler;
            _exceptionListener = exceptionListener;
            _contentProvider = contentProvider;
            _mergerHelper = new MergerHelper();
        }

        public async Task<string> ComposeDocumentAsync(List<IMergedPageInfo> pages, List<Bookmark> bookmarks,
            CancellationToken token)
        {
            // An empty or null page list yields null without touching progress or creating a file.
            if (pages == null || pages.Count == 0)
                return null;

            // Progress is sized to the page count. The XPS path advances it once per copied page.
            _progressHandler?.ResetProgress(pages.Count);
            // Only a list made entirely of XPS-like files takes the package-copy path. A single
            // PDF page anywhere sends the whole merge through PdfSharp, where XPS pages are
            // rasterised.
            if (pages.All(x => FileExtensionHelper.IsXpsAlike(x.FileInfo.FilePath)))
                return ComposeXpsDocument(pages, bookmarks, token);

            return await ComposePdfDocumentAsync(pages, bookmarks, token);
        }

        private async Task<string> ComposePdfDocumentAsync(List<IMergedPageInfo> pages, List<Bookmark> bookmarks,
            CancellationToken token)
        {
            try
            {
                // Groups the requested pages by file and converts each page number to a zero-based
                // index. For example, pages 1, 3, 3 of a file become the set {0, 2}. The cache
                // then loads each file once, and an XPS source renders only these indices.
                var pageIndices = pages
                    .GroupBy(x => x.FileInfo.FilePath)
                    .ToDictionary(x => x.Key,
                        g => new HashSet<int>(g.Select(x => x.SourcePageNumber - 1).Distinct()));

                // The cache opens each source through RunImportPdfDocumentAsync on first request
                // and disposes the imported documents at the end. The result document is disposed
                // after it has been saved.
                using (var cache = new PdfDocumentCache(RunImportPdfDocumentAsync))
                using (var resultDocument = new PdfDocument())
                {
                    var linkTransfer = new PdfInternalLinkTransfer();

                    foreach (var pageInfo in pages)
                    {
                        // Cancellation only stops adding pages. The pages added so far still go on
                        // to link restoration, bookmarks and saving.
                        if (token.IsCancellationRequested)
                            break;

                        var sourceDocument = await cache.GetOrCreateAsync(pageInfo.FileInfo.FilePath,
                            pageIndices[pageInfo.FileInfo.FilePath]);

                        var sourcePageIndex = pageInfo.SourcePageNumber - 1;
                        // AddPage with a page from an import-mode document copies that page into
                        // the result. Source pages keep their order in the list, so the result
                        // page order follows the page list, not the destination numbers.
                        var page = resultDocument.AddPage(sourceDocument.Pages[sourcePageIndex]);
                        // Reports the source document, the zero-based source index and the new
                        // page's one-based position in the result. RestoreInternalLinks can then
                        // redirect links once every page exists.
                        linkTransfer.PageAdded(sourceDocument, sourcePageIndex, page, resultDocument.PageCount);

                        if (pageInfo.RotationAngle != 0)
                        {
                            // The rotation angle is a key into XpsRotator.Rotations, and the value
                            // found there is cast to int for the PDF page's Rotate entry.
                            page.Rotate = (int)XpsRotator.Rotations[pageInfo.RotationAngle];
                        }

                        if (pageInfo.HasNumeration)
                            PdfNumerator.DrawPageNumber(page, pageInfo.ComposedPageNumber, _numerationSettings);
                    }

                    // Runs after the loop so that link targets on pages added later are present
                    // when links are re-pointed.
                    linkTransfer.RestoreInternalLinks(resultDocument);

                    // Bookmark page numbers are one-based positions in the result. Each one
                    // becomes a top-level outline entry opened at that page, and a number outside
                    // 1..PageCount throws and ends in the catch below.
                    foreach (var bookmark in bookmarks)
                    {
                        resultDocument.Outlines.Add(bookmark.BookmarkDescription,
                            resultDocument.Pages[bookmark.PageNumber - 1], true);
                    }

                    // The file name is a new GUID, so repeated merges never overwrite each other
                    // in the temp folder.
                    var filePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid() + ".pdf");
                    await resultDocument.SaveAsync(filePath);

                    _progressHandler?.CloseProgress(true);
                    return filePath;
                }
            }
            catch (Exception exc)
            {
                // Every failure closes progress as unsuccessful, hands the exception to the
                // listener and yields null instead of rethrowing.
                _progressHandler?.CloseProgress(false);
                _exceptionListener.HandleError(exc);
                return null;
            }
        }

        private Task<PdfDocument> RunImportPdfDocumentAsync(string filePath, HashSet<int> pageIndices)
        {
            // Runs the import on a thread-pool thread so that reading, and for XPS the rendering
            // and JPEG encoding, do not block the caller.
            return Task.Run(() => ImportPdfDocumentAsync(filePath, pageIndices));
        }

        private async Task<PdfDocument> ImportPdfDocumentAsync(string filePath, HashSet<int> pageIndices)
        {
            // A non-XPS source is assumed to be a PDF and is opened in Import mode, which PdfSharp
            // requires before pages can be copied into another document.
            if (!FileExtensionHelper.IsXpsAlike(filePath))
            {
                return PdfReader.Open(filePath, PdfDocumentOpenMode.Import);
            }

            // A temporary PDF gets one page per XPS page, so a zero-based source index maps to the
            // same index here.
            var xpsPdfDocument = new PdfDocument();

            using (var stream = File.OpenRead(filePath))
            using (var tileManager = new TilesManager(stream, DocumentKind.Xps))
            {
                for (var index = 0; index < tileManager.PageCount; index++)
                {
                    var size = await tileManager.LoadPage(index, CancellationToken.None);
                    var xpsPage = xpsPdfDocument.AddPage();
                    // XPS sizes are in 1/96-inch units, which XUnit.FromPresentation converts to
                    // PDF points. For example, an 816 by 1056 page becomes 612 by 792 points.
                    xpsPage.Width = XUnit.FromPresentation(size.Item1);
                    xpsPage.Height = XUnit.FromPresentation(size.Item2);

                    // Pages not requested stay blank but keep their size, so later indices still
                    // line up without the cost of rendering them.
                    if (!pageIndices.Contains(index))
                        continue;

                    var scale = ImageQuality.GetScale(Resources.HighQuality);
                    // The tile is sized in pixels as the page size times the quality scale. With a
                    // scale of 2, an 816 by 1056 page renders at 1632 by 2112.
                    var tile = new Tile
                    {
                        PageNum = index,
                        Height = size.Item2 * scale,
                        Width = size.Item1 * scale,
                        Scale = scale
                    };

                    var bitmapSource = tileManager.GetPage(tile, true);
                    var encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                    using (var xpsPageGraphics = XGraphics.FromPdfPage(xpsPage))
                    using (var jpegStream = new MemoryStream())
                    {
                        encoder.Save(jpegStream);
                        // The JPEG is stretched over the whole page in points, so the rendering
                        // scale affects sharpness but not placement.
                        xpsPageGraphics.DrawImage(XImage.FromStream(jpegStream), 0, 0, xpsPage.Width.Point,
                            xpsPage.Height.Point);
                    }
                }
            }

            using (var documentStream = new MemoryStream())
            {
                // The rasterised document is saved and reopened in Import mode, because pages can
                // only be copied into the result from an import-mode document.
                await xpsPdfDocument.SaveAsync(documentStream, false);
                documentStream.Position = 0;
                return PdfReader.Open(documentStream, PdfDocumentOpenMode.Import);
            }
        }

        /// <summary>
        /// Создание нового документа типа .Xps из массива страниц.
        /// </summary>
        private string ComposeXpsDocument(List<IMergedPageInfo> pages, List<Bookmark> bookmarks,
            CancellationToken token)
        {
            try
            {
                // The numbering font is made once per merge, and only when at least one page is
                // numbered. Its URI is kept for page markup and relationships.
                if (pages.Any(p => p.HasNumeration))
                    _fontFamilyStream = _mergerHelper.CreateRequestedFont(_fontFamily, out _fontFamilyUri);

                var resultFilePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), $"{Guid.NewGuid()}.xps");

                using (var memoryStream = new MemoryStream())
                {
                    // The package is built in memory and copied to disk only after it has been
                    // closed completely, so a failed build leaves no partial file at the result
                    // path.
                    using (var destPackage = Package.Open(memoryStream, FileMode.Create, FileAccess.ReadWrite))
                    {
                        var strategy = DefineXpsContentStrategy();

                        // Takes the package-level relationship parts from the first page's source
                        // package, skipping page relationship parts (names containing ".fpage.").
                        // Each is rewritten to keep only the default relationship types, so the
                        // result gets its root fixed-representation relationship from that source.
                        using (var sourceFileStream = _contentProvider.GetStream(pages.First().FileInfo, strategy))
                        using (var sourcePackage = Package.Open(sourceFileStream, FileMode.Open, FileAccess.Read))
                            foreach (var relPart in sourcePackage.GetParts()
                                .Where(part => part.ContentType == "application/vnd.openxmlformats-package.relationships+xml" && !part.Uri.OriginalString.Contains(".fpage.")))

                            {
                                var destinationRelPart = destPackage.CreatePart(relPart.Uri, relPart.ContentType, CompressionOption.Normal);
                                RewriteRelations(relPart.GetStream(), destinationRelPart.GetStream(), _defaultIncludedList);
                            }

                        // CopyPages returns true only when cancelled. The method then returns
                        // null, and the in-memory package is discarded without writing a file.
                        if (CopyPages(pages, token, destPackage, bookmarks, strategy))
                            return null;

                        if (pages.Any(p => p.HasNumeration))
                        {
                            // The font part is created after all pages have been copied. Its URI
                            // already appears in page Glyphs and F0 relationships, so it has to
                            // exist before the package is closed.
                            using (var fontStream = destPackage.CreatePart(_fontFamilyUri, "application/vnd.ms-package.obfuscated-opentype").GetStream(FileMode.Create))
                            {
                                _fontFamilyStream.CopyTo(fontStream);
                                _fontFamilyStream.Dispose();
                            }
                        }

                        // Runs last because the sequence lists every fixed document part, and
                        // those parts exist only after CopyPages.
                        RewriteFixedDocumentSequence(destPackage);
                    }

                    using (var fileStream = File.Create(resultFilePath))
                    {
                        // The stream is rewound because writing the package left its position at
                        // the end.
                        memoryStream.Position = 0;
                        memoryStream.CopyTo(fileStream);
                    }
                }

                _progressHandler?.CloseProgress(true);
                return resultFilePath;
            }
            catch (Exception exc)
            {
                _progressHandler?.CloseProgress(false);
                _exceptionListener.HandleError(exc);
                return null;
            }
        }

        /// <summary>
        /// Объединение двух документов с помощью Fdoc и Fpage.
        /// </summary>
        /// <param name="doc1">Первый документ, используемый для объединения.</param>
        /// <param name="doc2">Второй документ, используемый для объединения.</param>
        /// <param name="fileId2">ID второго документа.</param>
        /// <param name="file2Name">Имя второго файла.</param>
        /// <returns>Объединённый документ, созданный на основе двух документов.</returns>
        public async Task<string> MergeTwoDocumentsAsync(string doc1, string doc2, string fileId2, string file2Name = null)
        {
            bool isDoc1Xps = FileExtensionHelper.IsXpsAlike(doc1);
            bool isDoc2Xps = FileExtensionHelper.IsXpsAlike(doc2);

            // Merging an XPS-like file with a non-XPS file is refused with an
            // InvalidOperationException carrying the resource caption.
            if (isDoc1Xps != isDoc2Xps)
            {
                throw new InvalidOperationException(Resources.DocumentTypeMismatchCaption);
            }

            if (string.IsNullOrEmpty(file2Name))
            {
                // Without a display name, the file id is used as the description of the added
                // content.
                file2Name = fileId2;
            }

            if (isDoc1Xps)
            {
                return await MergeTwoXpsDocumentsAsync(doc1, doc2, fileId2, file2Name);
            }

            return await MergeTwoPdfDocumentsAsync(doc1, doc2, fileId2, file2Name);
        }

        public async Task<string> MergeTwoXpsDocumentsAsync(string doc1, string doc2, string fileId2, string file2Name = null)
        {
            // Both files are opened as XPS packages to read their page sizes. Each page starts
            // with its destination number equal to its source number.
            var fileInfo1 = CreateFileInfo(doc1);
            var fileInfo2 = CreateFileInfo(doc2);

            if (string.IsNullOrEmpty(file2Name))
                file2Name = fileId2;
            fileInfo2.FileName = file2Name;

            // Rewrites fileInfo1's and fileInfo2's destination numbers, and may drop fileInfo1's
            // pages, before the lists are concatenated below. It also returns the updated
            // FixedDocInfo.
            var docInfo = ProcessFixedDocInfo(doc1, fileId2, fileInfo1, fileInfo2);

            List<IMergedPageInfo> resultPages = new List<IMergedPageInfo>();

            resultPages.AddRange(fileInfo1.PageInfos);
            resultPages.AddRange(fileInfo2.PageInfos);

            // The pages are passed unsorted. The XPS path places each page by its destination
            // number when it builds the fixed document.
            var resultPath = await ComposeDocumentAsync(resultPages, GetBookmarks(docInfo), CancellationToken.None);

            // The updated page map is stored only when composing succeeded, so a later merge into
            // the result can find this file's pages again.
            if (!string.IsNullOrEmpty(resultPath))
                WriteFixedDocInfo(resultPath, docInfo);
            return resultPath;
        }

        public async Task<string> MergeTwoPdfDocumentsAsync(string doc1, string doc2, string fileId2, string file2Name = null)
        {
            if (string.IsNullOrEmpty(file2Name))
                file2Name = fileId2;

            // Reads the stored page map and the page count of the earlier result. A missing or
            // unreadable file gives an empty map and a count of 0.
            var result = GetPdfFixedDocInfoWithPageCount(doc1);
            var docInfo = result.docInfo;
            var doc1PageCount = result.pageCount;

            var existingDoc2Content = docInfo.FixedDocContents
                .FirstOrDefault(f => IsMatchingPilotContent(f, fileId2));
            // A replacement happens only for a content with this id that carries the marker and
            // has at least one page. Otherwise the new file is appended.
            bool hasExistingDoc2 = existingDoc2Content != null && existingDoc2Content.Pages.Count > 0;

            List<PdfPageInfo> doc2PageInfos = CreatePdfPageInfos(doc2);
            List<PdfPageInfo> doc1Pages;

            if (hasExistingDoc2)
            {
                var existingPages = existingDoc2Content.Pages;
                int oldPageCount = existingPages.Count;
                int newPageCount = doc2PageInfos.Count;
                int countDelta = newPageCount - oldPageCount;

                int insertionIndex = docInfo.FixedDocContents.IndexOf(existingDoc2Content);
                docInfo.FixedDocContents.RemoveAt(insertionIndex);

                // New pages reuse the old destination numbers first and continue after the last
                // old one. With old pages [4,5,6] and 5 new pages, the destinations are 4,5,6,7,8.
                for (int i = 0; i < newPageCount; i++)
                {
                    doc2PageInfos[i].DestinationPageNumber = i < oldPageCount
                        ? existingPages[i]
                        : existingPages[oldPageCount - 1] + (i - oldPageCount + 1);
                }

                // Keeps the earlier result's pages that the replaced file did not occupy, each at
                // its own number. In a 10-page result with old pages [4,5,6], pages 1,2,3,7,8,9,10
                // stay.
                var existingPageSet = new HashSet<int>(existingPages);
                doc1Pages = new List<PdfPageInfo>(doc1PageCount);
                for (int i = 0; i < doc1PageCount; i++)
                {
                    int pageNumber = i + 1;
                    if (!existingPageSet.Contains(pageNumber))
                    {
                        doc1Pages.Add(new PdfPageInfo
                        {
                            SourcePageNumber = pageNumber,
                            DestinationPageNumber = pageNumber,
                            FilePath = doc1
                        });
                    }
                }

                // When the page count changes, every kept page and every other content page after
                // the old block moves by the difference. With 3 old pages, 5 new pages and a last
                // old page of 6, pages 7..10 become 9..12, so the numbers 1..12 stay contiguous.
                if (countDelta != 0)
                {
                    int lastOldPage = existingPages[oldPageCount - 1];
                    foreach (var page in doc1Pages)
                    {
                        if (page.DestinationPageNumber > lastOldPage)
                            page.DestinationPageNumber += countDelta;
                    }

                    foreach (var content in docInfo.FixedDocContents)
                    {
                        // Contents with no pages are left alone.
                        if (content.Pages.Count == 0)
                            continue;

                        for (int i = 0; i < content.Pages.Count; i++)
                        {
                            if (content.Pages[i] > lastOldPage)
                                content.Pages[i] += countDelta;
                        }
                    }
                }

                var newDoc2Pages = doc2PageInfos.Select(p => p.DestinationPageNumber).ToList();

                // The replaced entry goes back at the same index, so the order of contents, and
                // with it the order of top-level bookmarks, is kept.
                docInfo.FixedDocContents.Insert(insertionIndex, new FixedDocContent
                {
                    Name = fileId2,
                    Pages = newDoc2Pages,
                    Metadata = PUBLISHED_BY_PILOT,
                    Description = file2Name
                });
            }
            else
            {
                // Append case: every page of the earlier result keeps its number, and the new file
                // follows. With 10 existing pages and 3 new ones, the new pages get 11, 12 and 13.
                doc1Pages = CreatePdfPageInfos(doc1, doc1PageCount);

                int startDoc2Page = doc1Pages.Count + 1;
                for (int i = 0; i < doc2PageInfos.Count; i++)
                {
                    doc2PageInfos[i].DestinationPageNumber = startDoc2Page + i;
                }

                docInfo.FixedDocContents.Add(new FixedDocContent
                {
                    Name = fileId2,
                    Pages = doc2PageInfos.Select(p => p.DestinationPageNumber).ToList(),
                    Metadata = PUBLISHED_BY_PILOT,
                    Description = file2Name
                });
            }

            var fileInfo1 = new FileInfo(doc1, Path.GetFileName(doc1));
            var fileInfo2 = new FileInfo(doc2, Path.GetFileName(doc2));

            var resultPages = new List<IMergedPageInfo>(doc1Pages.Count + doc2PageInfos.Count);

            foreach (var page in doc1Pages)
            {
                resultPages.Add(new SimpleMergedPageInfo
                {
                    SourceFilePath = doc1,
                    SourcePageNumber = page.SourcePageNumber,
                    DestinationPageNumber = page.DestinationPageNumber,
                    FileInfo = fileInfo1
                });
            }

            foreach (var page in doc2PageInfos)
            {
                resultPages.Add(new SimpleMergedPageInfo
                {
                    SourceFilePath = doc2,
                    SourcePageNumber = page.SourcePageNumber,
                    DestinationPageNumber = page.DestinationPageNumber,
                    FileInfo = fileInfo2
                });
            }

            // Sorting by destination is needed here, because the PDF compose path adds pages in
            // list order.
            resultPages = resultPages
                .OrderBy(p => p.DestinationPageNumber)
                .ToList();

            // Bookmarks are built from the updated page map, after destinations are final, so they
            // point at pages in the merged result.
            var mergedBookmarks = BuildMergedBookmarks(doc1, doc2, fileId2, doc1Pages, doc2PageInfos, docInfo);

            var resultPath = await ComposeDocumentAsync(resultPages, mergedBookmarks, CancellationToken.None);
            if (!string.IsNullOrEmpty(resultPath))
            {
                // If the map cannot be written, the failure is swallowed inside
                // WriteFixedDocInfoToPdf, and the merged path is still returned.
                WriteFixedDocInfoToPdf(resultPath, docInfo);
            }

            return resultPath;
        }

        private List<Bookmark> BuildMergedBookmarks(
            string doc1,
            string doc2,
            string fileId2,
            List<PdfPageInfo> pageInfos1,
            List<PdfPageInfo> pageInfos2,
            FixedDocInfo docInfo)
        {
            // Source page numbers are unique in both lists because they come from sequential
            // ranges, so ToDictionary cannot meet a duplicate key.
            var doc1PageInfoMap = pageInfos1.ToDictionary(p => p.SourcePageNumber);
            var doc2PageInfoMap = pageInfos2.ToDictionary(p => p.SourcePageNumber);

            // Each file's own bookmarks are moved to destination pages. Bookmarks on doc1 pages
            // replaced by doc2 are dropped, because those source pages are missing from doc1's
            // map.
            var doc1Bookmarks = MapBookmarksToDestination(LoadBookmarks(doc1), doc1PageInfoMap);
            var doc2Bookmarks = MapBookmarksToDestination(LoadBookmarks(doc2), doc2PageInfoMap);

            var result = new List<Bookmark>();
            // One key set serves both heading and inner bookmarks. A source bookmark with the same
            // description and page as a content heading is therefore not added twice.
            var seenBookmarkPages = new HashSet<string>();

            foreach (var content in docInfo.FixedDocContents)
            {
                if (content.Pages == null || content.Pages.Count == 0)
                    continue;

                var pageSet = new HashSet<int>(content.Pages);
                // Each content gives a level-1 heading at its first page, labelled with its
                // description or, if that is null, its name.
                var description = content.Description ?? content.Name;
                var contentKey = $"{description}_{content.Pages[0]}";
                if (seenBookmarkPages.Add(contentKey))
                {
                    result.Add(new Bookmark(content.Name, description, content.Pages[0], 1));
                }

                // Inner bookmarks for a content come from doc2 when the content is the merged
                // file, and from doc1 otherwise. A bookmark is kept only if its destination page
                // belongs to that content.
                var sourceBookmarks = content.Name == fileId2 ? doc2Bookmarks : doc1Bookmarks;
                foreach (var bookmark in sourceBookmarks)
                {
                    if (!pageSet.Contains(bookmark.PageNumber))
                        continue;

                    var bookmarkKey = $"{bookmark.BookmarkDescription}_{bookmark.PageNumber}";
                    if (seenBookmarkPages.Add(bookmarkKey))
                    {
                        result.Add(bookmark);
                    }
                }
            }

            // OrderBy is stable, so on a shared page a content heading added first stays ahead of
            // the inner bookmarks.
            return result
                .OrderBy(b => b.PageNumber)
                .ToList();
        }

        private static List<Bookmark> MapBookmarksToDestination(
            List<Bookmark> sourceBookmarks,
            Dictionary<int, PdfPageInfo> pageInfosByPage)
        {
            var mapped = new List<Bookmark>();

            if (sourceBookmarks == null || sourceBookmarks.Count == 0)
                return mapped;

            foreach (var bookmark in sourceBookmarks)
            {
                // Bookmarks on pages without a mapping are left out.
                if (!pageInfosByPage.TryGetValue(bookmark.PageNumber, out var pageInfo))
                    continue;

                // The level is raised by one so that file bookmarks sit under the level-1 content
                // heading built in BuildMergedBookmarks.
                mapped.Add(new Bookmark(bookmark.BookmarkContent, bookmark.BookmarkDescription,
                    pageInfo.DestinationPageNumber, bookmark.OutlineLevel + 1));
            }

            return mapped;
        }

        private bool CopyPages(List<IMergedPageInfo> pages, CancellationToken token, Package destPackage, List<Bookmark> bookmarks, DocumentContentStrategy strategy)
        {
            List<PageContent> pagesToCopy = new List<PageContent>();
            // Reset for each merge. The map for a file is stored only after its resources have
            // been copied, so conflict counting sees earlier files only.
            _conflictedResources = new Dictionary<IFileInfo, Dictionary<string, string>>();
            var linkBookmarks = new List<Bookmark>();
            // Processes each distinct source file once, in order of first appearance, and opens
            // its package a single time for all of its pages.
            foreach (var fileInfo in pages.GroupBy(p => p.FileInfo).Select(grp => grp.First().FileInfo))
            {
                if (token.IsCancellationRequested)
                    return true;

                using (var fileStream = _contentProvider.GetStream(fileInfo, strategy))
                using (Package sourcePackage = Package.Open(fileStream, FileMode.Open, FileAccess.Read))
                {
                    var relatedPages = pages.Where(p => p.FileInfo.Equals(fileInfo)).ToList();

                    // Resources must be copied before the pages so that the rename map exists when
                    // page markup and page relationships are rewritten.
                    var conflictedResources = CopyResources(sourcePackage, destPackage);
                    _conflictedResources[fileInfo] = conflictedResources;

                    var sourcePageParts = sourcePackage.GetParts()
                        .Where(part => part.ContentType.Equals(
                            "application/vnd.ms-package.xps-fixedpage+xml"))
                        .ToList();
                    // Gives page paths in fixed-document order, so the one-based source page
                    // number selects the page by position.
                    var pagesFromFdoc = _mergerHelper.GetPagesFromFdoc(sourcePackage, sourcePageParts);

                    foreach (var relatedPage in relatedPages)
                    {
                        if (token.IsCancellationRequested)
                            return true;

                        var pagePath = pagesFromFdoc.ElementAtOrDefault(relatedPage.SourcePageNumber - 1);
                        var sourcePagePart =
                            sourcePageParts.FirstOrDefault(p => p.Uri.OriginalString.Contains(pagePath));

                        var fixedPageName = XpsReader.GetFileName(sourcePagePart.Uri.OriginalString);
                        // Prefixes the page file name with its destination number so that pages
                        // from different sources cannot collide. For example,
                        // "/Documents/1/Pages/1.fpage" for destination 7 becomes
                        // "/Documents/1/Pages/7_1.fpage".
                        var newPageName = sourcePagePart.Uri.OriginalString.Replace(fixedPageName,
                            relatedPage.DestinationPageNumber + "_" + fixedPageName);

                        // Recorded for CreateFixedDocumentFdoc, which looks pages up by
                        // destination number and places them in order.
                        pagesToCopy.Add(new PageContent(newPageName, relatedPage.DestinationPageNumber));

                        Uri resultPageUri = new Uri(newPageName, UriKind.Relative);

                        // A plain copy comes first. The resource rename below then rewrites the
                        // same destination part from the source part.
                        _mergerHelper.CopyPart(sourcePagePart, destPackage, resultPageUri);

                        // Update resource with renaming while copying.
                        ChangeConflictedResourceInPage(sourcePagePart, destPackage, resultPageUri, conflictedResources);

                        if (relatedPage.RotationAngle != 0)
                            XpsRotator.RotateFixedPage(destPackage.GetPart(resultPageUri), destPackage,
                                relatedPage.RotationAngle, resultPageUri);

                        // Adds the number glyphs, and also a hidden link target if any bookmark
                        // points at this destination page. The returned name is collected so that
                        // the outline and the fixed document can refer to it.
                        var linkName = CreateNumerationAndBookmark(destPackage.GetPart(resultPageUri),
                            relatedPage.ComposedPageNumber, relatedPage.HasNumeration,
                            relatedPage.DestinationPageNumber, bookmarks.Any(b => b.PageNumber == relatedPage.DestinationPageNumber));
                        if (!string.IsNullOrEmpty(linkName))
                            linkBookmarks.Add(new Bookmark(linkName, "", relatedPage.DestinationPageNumber));

                        // Finds the source page's relationship part by file-name prefix, within
                        // the same folder path as the page.
                        var relsPart = sourcePackage.GetParts().FirstOrDefault(part =>
                            part.ContentType.Equals(
                                "application/vnd.openxmlformats-package.relationships+xml") &&
                            XpsReader.GetFileName(part.Uri.OriginalString).StartsWith(fixedPageName)
                            && part.Uri.OriginalString.StartsWith(pagePath.Substring(0, pagePath.LastIndexOf("/"))));

                        var pageName = XpsReader.GetFileName(sourcePagePart.Uri.OriginalString);
                        if (relsPart != null)
                        {
                            // The relationship part is renamed with the same destination prefix as
                            // its page, so it stays attached to the renamed page.
                            var newRelsPartUri = new Uri(relsPart.Uri.OriginalString.Replace(pageName,
                                relatedPage.DestinationPageNumber + "_" + pageName), UriKind.Relative);

                            var destRelsPart = destPackage.CreatePart(newRelsPartUri,
                                "application/vnd.openxmlformats-package.relationships+xml", CompressionOption.Normal);
                            // Rewriting redirects targets of renamed resources and, for numbered
                            // pages, inserts the F0 font relationship.
                            RewriteRelations(relsPart.GetStream(), destRelsPart.GetStream(), _defaultIncludedList,
                                conflictedResources, relatedPage.HasNumeration, _fontFamilyUri);
                        }
                        else if (relatedPage.HasNumeration)
                        {
                            // A numbered page with no source relationships still needs one for the
                            // font, so a new part is made in the page folder's _rels, named after
                            // the new page file plus ".rels".
                            var relsFilePath = new Uri(new StringBuilder()
                                .Append(pagePath.Substring(0, pagePath.LastIndexOf("/")))
                                .Append("/_rels/")
                                .Append(XpsReader.GetFileName(newPageName))
                                .Append(".rels").ToString(), UriKind.Relative);
                            var destRelsPart = destPackage.CreatePart(relsFilePath,
                                "application/vnd.openxmlformats-package.relationships+xml", CompressionOption.Normal);
                            _mergerHelper.CreatePageRelation(destRelsPart.GetStream(), _fontFamilyUri);
                        }
                        _progressHandler?.IncrementProgress(string.Empty);
                    }

                    // Called after each source file with that file's pages and all page entries
                    // collected so far. The first call creates the fixed document, and later calls
                    // insert pages at their destination positions.
                    CreateFixedDocumentFdoc(relatedPages, pagesToCopy, sourcePackage, destPackage);
                }
            }

            // The result has one fixed document, the first one created, and the document structure
            // and link targets are attached to it.
            var resultFdocUri = destPackage.GetParts()
                .FirstOrDefault(part => part.ContentType.Equals(
                    "application/vnd.ms-package.xps-fixeddocument+xml"))
                .Uri;

            // The structure part path comes from this call, so the relationship and the part it
            // targets share one name.
            var structPath = CreateOrModifyFdocRels(resultFdocUri.OriginalString, destPackage);
            CreateDocumentStructure(structPath, XpsReader.GetFileName(resultFdocUri.OriginalString), bookmarks, linkBookmarks,
                destPackage);

            // Runs after every page is in the fixed document, because link targets are placed by
            // counting PageContent entries.
            ModifyFdocForBookmarks(resultFdocUri, destPackage, linkBookmarks);

            return false;
        }

        private void CreateDocumentStructure(string structPath, string fdocName, IEnumerable<Bookmark> bookmarks, List<Bookmark> bookmarksOnPage, Package destPackage)
        {
            var structUri = new Uri(structPath, UriKind.Relative);

            // An existing structure part is replaced completely rather than merged.
            if (destPackage.PartExists(structUri))
                destPackage.DeletePart(structUri);

            using (var stream = destPackage.CreatePart(structUri,
                "application/vnd.ms-package.xps-documentstructure+xml")
                .GetStream(FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("DocumentStructure", "http://schemas.microsoft.com/xps/2005/06/documentstructure");
                writer.WriteStartElement("DocumentStructure.Outline");
                writer.WriteStartElement("DocumentOutline");
                writer.WriteAttributeString("xml", "lang", null, "ru-RU");

                foreach (var bookmark in bookmarks)
                {
                    writer.WriteStartElement("OutlineEntry");
                    writer.WriteAttributeString("OutlineLevel", bookmark.OutlineLevel.ToString());
                    // Runs of non-word characters followed by whitespace collapse to one
                    // underscore. "Report - final" becomes "Report_final", while "A B" stays
                    // unchanged, because the pattern needs at least two characters.
                    var description = bookmark.BookmarkDescription != null
                        ? Regex.Replace(bookmark.BookmarkDescription, "\\W+\\s+", "_", RegexOptions.IgnoreCase)
                        : null;
                    writer.WriteAttributeString("Description", description);
                    // Each outline entry points, from the Structure folder one level below the
                    // fixed document, to the link target placed on its page. First throws if a
                    // bookmark's page was not among the copied pages, because only copied pages
                    // receive link targets.
                    writer.WriteAttributeString("OutlineTarget",
                        $"../{fdocName}#{bookmarksOnPage.First(b => b.PageNumber == bookmark.PageNumber).BookmarkContent}");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        private void ModifyFdocForBookmarks(Uri fdocUri, Package destPackage, List<Bookmark> bookmarks)
        {
            var fdocPart = destPackage.GetPart(fdocUri);
            // The part is read fully into memory first, because opening its stream with
            // FileMode.Create truncates it. The reader works on the copy while the writer replaces
            // the content.
            using (var stream = new MemoryStream(ToByteArray(fdocPart.GetStream())))
            using (var reader = XmlReader.Create(stream))

            using (var modifiedFdocStream = fdocPart.GetStream(FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(modifiedFdocStream,
                new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Auto,
                    OmitXmlDeclaration = true,
                    Indent = true
                }))
            {
                writer.WriteStartDocument();

                // PageContent entries are counted in document order, and the count is taken as the
                // destination page number when bookmark links are matched.
                int pageCounter = 0;

                do
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name != null && reader.Name.Equals("PageContent"))
                            {
                                pageCounter++;
                                var bookmarksPage = bookmarks.Where(b => b.PageNumber == pageCounter).ToList();
                                // A page with links is written again with only its Source and a
                                // LinkTargets list. Break leaves the switch, so the original
                                // element is not copied as well.
                                if (bookmarksPage.Any())
                                {
                                    var pageContentSource = reader.GetAttribute("Source");

                                    writer.WriteStartElement("PageContent");
                                    writer.WriteAttributeString("Source", pageContentSource);
                                    writer.WriteStartElement("PageContent.LinkTargets");

                                    foreach (var bookmark in bookmarksPage)
                                    {
                                        writer.WriteStartElement("LinkTarget");
                                        writer.WriteAttributeString("Name", bookmark.BookmarkContent);
                                        writer.WriteEndElement();
                                    }

                                    writer.WriteEndElement();
                                    writer.WriteEndElement();
                                    break;
                                }
                            }
                            MergerHelper.WriteElement(reader, writer);
                            break;
                        case XmlNodeType.Text:
                            writer.WriteString(reader.Value);
                            break;
                        case XmlNodeType.EndElement:
                            writer.WriteEndElement();
                            break;
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            writer.WriteWhitespace(reader.Value);
                            break;
                    }
                } while (reader.Read());

                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        private string CreateOrModifyFdocRels(string fdocPath, Package destPackage)
        {
            var sb = new StringBuilder();
            // Builds paths beside the fixed document. For "/Documents/1/FixedDocument.fdoc", the
            // relationship part is "/Documents/1/_rels/FixedDocument.fdoc.rels" and the structure
            // is "/Documents/1/Structure/DocStructure.struct".
            var fdocFolder = fdocPath.Substring(0, fdocPath.LastIndexOf("/"));
            var fdocFileName = XpsReader.GetFileName(fdocPath);
            var relsUri = new Uri(sb.Append(fdocFolder).Append("/_rels/").Append(fdocFileName).Append(".rels").ToString(), UriKind.Relative);
            sb.Clear();
            var structurePath = sb.Append(fdocFolder).Append("/Structure/DocStructure.struct").ToString();

            // The relationship part is opened with FileMode.Create, so whatever it held before is
            // replaced by this single structure relationship.
            using (var stream = (destPackage.PartExists(relsUri) ? destPackage.GetPart(relsUri) : destPackage.CreatePart(
                relsUri,
                "application/vnd.openxmlformats-package.relationships+xml")).GetStream(FileMode.Create, FileAccess.Write))
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Auto,
                OmitXmlDeclaration = false,
                Indent = true
            }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Relationships",
                    "http://schemas.openxmlformats.org/package/2006/relationships");
                writer.WriteStartElement("Relationship");
                writer.WriteAttributeString("Target", structurePath);
                writer.WriteAttributeString("Id", "F1");
                writer.WriteAttributeString("Type",
                    "http://schemas.microsoft.com/xps/2005/06/documentstructure");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }

            return structurePath;
        }

        private string CreateNumerationAndBookmark(PackagePart sourcePart, int composedPageNumber, bool hasNumeration, int destinationPageNumber, bool hasBookmark)
        {
            var tagName = "";
            // The page is snapshotted into memory, then rewritten into the same part, with the
            // output stream closed by the writer.
            using (var stream = new MemoryStream(ToByteArray(sourcePart.GetStream())))
            using (var reader = XmlReader.Create(stream))
            using (XmlWriter writer = XmlWriter.Create(sourcePart.GetStream(FileMode.Create, FileAccess.Write), new XmlWriterSettings { CloseOutput = true }))
            {
                var width = 0d;
                var height = 0d;
                bool hasNext;

                do
                {
                    bool isSkipFlag = false;
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.Equals("FixedPage"))
                            {
                                // Page width and height are read with invariant culture. If an
                                // attribute is missing or does not parse, the value stays 0, which
                                // then feeds the number position and the link mark.
                                double.TryParse(reader.GetAttribute("Width"), NumberStyles.Any, CultureInfo.InvariantCulture, out width);
                                double.TryParse(reader.GetAttribute("Height"), NumberStyles.Any, CultureInfo.InvariantCulture, out height);
                            }
                            if (reader.Name.Contains("Canvas") || reader.Name.Contains("Glyphs"))
                            {
                                var name = reader.GetAttribute("Name");
                                if (!string.IsNullOrEmpty(name))
                                {
                                    // Number glyphs from an earlier merge are removed with Skip
                                    // before new ones are added, so re-merging never stacks page
                                    // numbers.
                                    if (name.Equals("numeration_item"))
                                    {
                                        reader.MoveToElement();
                                        reader.Skip();
                                        isSkipFlag = true;
                                        break;
                                    }
                                }
                            }

                            MergerHelper.WriteElement(reader, writer);
                            break;
                        case XmlNodeType.Text:
                            writer.WriteString(reader.Value);
                            break;
                        case XmlNodeType.EndElement:
                            // The number is appended just before FixedPage closes, so it is drawn
                            // above all existing content.
                            if (hasNumeration && reader.Name.Equals("FixedPage"))
                            {
                                var location = _mergerHelper.CountNumerationPosition(composedPageNumber, width, height, _fontFamily, _fontSize, _xOffset, _yOffset, _horizontalAlignment, _verticalAlignment);

                                writer.WriteStartElement("Glyphs");
                                writer.WriteAttributeString("Name", "numeration_item");
                                writer.WriteAttributeString("OriginX", location.X.ToString(CultureInfo.InvariantCulture));
                                writer.WriteAttributeString("OriginY", location.Y.ToString(CultureInfo.InvariantCulture));
                                writer.WriteAttributeString("FontRenderingEmSize", _fontSize.ToString());
                                writer.WriteAttributeString("FontUri", _fontFamilyUri.OriginalString);
                                writer.WriteAttributeString("UnicodeString", composedPageNumber.ToString());
                                writer.WriteAttributeString("Fill", "#FF000000");
                                writer.WriteAttributeString("xml", "lang", null, "en-US");
                                writer.WriteEndElement();
                            }

                            if (hasBookmark)
                                if (reader.Name.Equals("FixedPage"))
                                {
                                    // The link target name combines the destination page with a
                                    // new GUID, which makes it unique across merges.
                                    tagName = $"PG_{destinationPageNumber}_LNK_{Guid.NewGuid().ToString("N")}";

                                    writer.WriteStartElement("Canvas");
                                    writer.WriteStartElement("Path");
                                    writer.WriteAttributeString("Name", tagName);
                                    // Draws a 20-unit horizontal line centred on the top edge. For
                                    // a page 816 wide it runs from 398,0 to 418,0. The stroke
                                    // colour has zero alpha, so the mark is invisible.
                                    writer.WriteAttributeString("Data",
                                        $"M {(width / 2 - 10).ToString(CultureInfo.InvariantCulture)},{0} L {(width / 2 + 10).ToString(CultureInfo.InvariantCulture)},{0}");
                                    writer.WriteAttributeString("Stroke", "#00000000");
                                    writer.WriteAttributeString("StrokeThickness", "1");
                                    writer.WriteEndElement();

                                    writer.WriteEndElement();
                                }

                            writer.WriteEndElement();
                            break;
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            writer.WriteWhitespace(reader.Value);
                            break;
                    }
                    // After Skip the reader already sits on the next node, so the loop only tests
                    // for the end of input. Calling Read here would lose that node.
                    hasNext = isSkipFlag ? !reader.EOF : reader.Read();
                } while (hasNext);
            }
            // Empty unless a link target was written, and CopyPages records a link bookmark only
            // for a non-empty name.
            return tagName;
        }

        private void RewriteFixedDocumentSequence(Package destPackage)
        {
            // The fixed-representation relationships in the result came from the source's root
            // relationship part. Each target gets a new sequence part listing every fixed document
            // in the package.
            foreach (var relation in destPackage.GetRelationships())
            {
                if (relation.RelationshipType == "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation")
                {
                    string partPath = relation.TargetUri.OriginalString;

                    // Relationship targets can be relative, but a part URI has to start with a
                    // slash.
                    if (partPath[0] != '/') partPath = '/' + partPath;

                    var sourceUri = new Uri(partPath, UriKind.Relative);

                    using (var stream = destPackage
                        .CreatePart(sourceUri, "application/vnd.ms-package.xps-fixeddocumentsequence+xml", CompressionOption.Normal)
                        .GetStream(FileMode.Create))
                    using (XmlWriter writer = XmlWriter.Create(stream,
                        new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true }))
                    {
                        var fdocParts = destPackage.GetParts().Where(part =>
                            part.ContentType.Equals(
                                "application/vnd.ms-package.xps-fixeddocument+xml"));

                        writer.WriteStartDocument();
                        writer.WriteStartElement("FixedDocumentSequence", "http://schemas.microsoft.com/xps/2005/06");
                        foreach (var fdocPart in fdocParts)
                        {
                            writer.WriteStartElement("DocumentReference");
                            writer.WriteAttributeString("Source", fdocPart.Uri.OriginalString);
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                    }
                }
            }
        }

        private Dictionary<string, string> CopyResources(Package sourcePackage,
            Package destPackage)
        {
            // Every relationship part in the source is scanned, so resources needed by any page
            // are gathered, including pages that are not copied.
            var filteredParts = sourcePackage.GetParts()
                .Where(part =>
                    part.ContentType == "application/vnd.openxmlformats-package.relationships+xml");

            var conflictedResources = new Dictionary<string, string>();
            var globalExternalResources = new List<string>();
            
            foreach (var part in filteredParts)
            {
                XElement relations = XElement.Load(part.GetStream());
                var externalResources = relations.Descendants(relations.GetDefaultNamespace() + "Relationship")
                    .Where(e => e.Attribute("Type").Value.Equals(
                        "http://schemas.microsoft.com/xps/2005/06/required-resource"))
                    .Select(e => e.Attribute("Target").Value).ToList();
                globalExternalResources.AddRange(externalResources);
            }

            // Source parts are matched by file name only, not by full path, for each distinct
            // required resource.
            foreach (var requiredResourcePath in globalExternalResources
                         .Distinct())
            {
                foreach (var resourcePart in sourcePackage.GetParts()
                             .Where(part => XpsReader.GetFileName(part.Uri.OriginalString).Equals(XpsReader.GetFileName(requiredResourcePath))))
                {
                    // Signature origin parts are never copied.
                    if (resourcePart.ContentType ==
                        "application/vnd.openxmlformats-package.digital-signature-origin") continue;
                    // A font already present under the same name is kept when its stream compares
                    // equal. Otherwise it is stored again under a new GUID name and recorded as
                    // renamed.
                    if (resourcePart.ContentType == "application/vnd.ms-package.obfuscated-opentype")
                    {
                        if (!destPackage.PartExists(resourcePart.Uri))
                        {
                            _mergerHelper.CopyPart(resourcePart, destPackage);
                        }
                        else
                        {
                            var destStream = destPackage.GetPart(resourcePart.Uri).GetStream();
                            var sourceStream = sourcePackage.GetPart(resourcePart.Uri).GetStream();

                            if (!destStream.Equals(sourceStream))
                            {
                                var newUri = HandleFontConflict(destPackage, resourcePart);
                                conflictedResources.Add(resourcePart.Uri.OriginalString, newUri);
                            }
                        }
                    }
                    else if (!destPackage.PartExists(resourcePart.Uri))
                    {
                        _mergerHelper.CopyPart(resourcePart, destPackage);
                    }
                    else
                    {
                        var newUri = HandleResourceConflict(destPackage, resourcePart);
                        conflictedResources.Add(resourcePart.Uri.OriginalString, newUri);
                    }
                }
            }

            // The map goes from original URI to new URI for renamed resources of this source only.
            // It is empty when nothing clashed.
            return conflictedResources;
        }

        public static void ChangeConflictedResourceInPage(PackagePart sourcePagePart, Package resultPackage, Uri pageUri,
            Dictionary<string, string> conflictedResources)
        {
            // With no renames, the plain copy made by CopyPages is left as it is.
            if (!conflictedResources.Any())
                return;

            using (var stream = sourcePagePart.GetStream())
            using (var reader = XmlReader.Create(stream))
            using (var pageStream = resultPackage.GetPart(pageUri).GetStream(FileMode.Create))
            using (XmlWriter writer = XmlWriter.Create(pageStream,
                       new XmlWriterSettings
                       {
                           ConformanceLevel = ConformanceLevel.Auto,
                           OmitXmlDeclaration = true,
                           Indent = true
                       }))
            {
                XpsReader.RenameResource(reader, writer, conflictedResources);
                writer.Flush();
            }
        }

        /// <summary>
        /// Записывает ресурс в конечный пакет после строчки.
        /// </summary>
        /// <returns>Путь ресурса в пакете. Относительный.</returns>
        private string HandleResourceConflict(Package destPackage, PackagePart resourcePart)
        {
            var existingUri = resourcePart.Uri;

            // The suffix starts at one more than the number of earlier files that renamed this
            // same URI. For "/Resources/image.png" with no earlier renames, the first try is
            // "/Resources/image_1.png".
            int count = _conflictedResources.Values.Count(fileResources =>
                fileResources.ContainsKey(existingUri.OriginalString)) + 1;
            var extension = Path.GetExtension(existingUri.OriginalString);
            string tmpPath = existingUri.OriginalString.Substring(0,
                existingUri.OriginalString.Length - extension.Length);
            var newUri =
                new Uri($"{tmpPath}_{count}{extension}", UriKind.Relative);

            // The number is increased until the name is free in the destination package.
            while (destPackage.PartExists(newUri))
            {
                count++;
                newUri = new Uri($"{tmpPath}_{count}{extension}", UriKind.Relative);
            }

            _mergerHelper.CopyPart(resourcePart, destPackage, newUri);
            return newUri.OriginalString;
        }

        private string HandleFontConflict(Package destPackage, PackagePart resourcePart)
        {
            var initialUri = resourcePart.Uri;
            var extension = Path.GetExtension(initialUri.OriginalString);
            var destFileName = Path.GetFileNameWithoutExtension(initialUri.OriginalString);
            var destGuid = Guid.Parse(destFileName);
            var fontGuid = Guid.NewGuid();
            // Removes the file name to keep the folder, so the new part sits next to the original
            // under a new GUID name with the same extension.
            var tmpString = initialUri.OriginalString.Replace(destFileName + extension, "");
            var newUri = new Uri($"{tmpString}{fontGuid}{extension}", UriKind.Relative);

            var fontBytes = ToByteArray(resourcePart.GetStream());

            XpsFont.ObfuscateFontData(fontBytes, destGuid); //Unobfuscate
            XpsFont.ObfuscateFontData(fontBytes, fontGuid); //Obfuscate using a new file name

            using (Stream outStream = destPackage
                       .CreatePart(newUri, resourcePart.ContentType, CompressionOption.Normal)
                       .GetStream(FileMode.Open, FileAccess.Write))
            using (MemoryStream stream = new MemoryStream(fontBytes))
            {
                stream.CopyTo(outStream);
            }

            return newUri.OriginalString;
        }

        private static byte[] ToByteArray(Stream stream)
        {
            // The given stream is disposed here. Callers pass part streams they only need to read
            // once.
            using (stream)
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private void CreateFixedDocumentFdoc(IEnumerable<IMergedPageInfo> pages, List<PageContent> pageContents, Package sourcePackage, Package destPackage)
        {
            var pagesToBeMoved = pages.ToList();
            // An empty page set for a source file is refused with an ArgumentException.
            if (!pagesToBeMoved.Any())
                throw new ArgumentException("Argument is empty collection", "pages");


            var destFdocPart =
                destPackage.GetParts().FirstOrDefault(part =>
                    part.ContentType.Equals("application/vnd.ms-package.xps-fixeddocument+xml"));
            var sourceFdocUri = sourcePackage.GetParts().FirstOrDefault(part =>
                part.ContentType.Equals("application/vnd.ms-package.xps-fixeddocument+xml")).Uri;
            // The first source file creates the fixed document under its own fixed-document URI
            // and lists its pages in the given order.
            if (destFdocPart == null)
            {
                using (Stream outFdoc = destPackage.
                           CreatePart(sourceFdocUri, "application/vnd.ms-package.xps-fixeddocument+xml",
                               CompressionOption.Normal)
                           .GetStream(FileMode.Create))
                using (XmlWriter writer = XmlWriter.Create(outFdoc,
                           new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("FixedDocument", "http://schemas.microsoft.com/xps/2005/06");

                    foreach (var page in pagesToBeMoved)
                    {
                        MergerHelper.WritePageContent(writer,
                            pageContents.FirstOrDefault(p => p.PageNumber == page.DestinationPageNumber).PageContentSource);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }

                return;
            }

            // Tracks the highest destination number already written, so new pages can be slotted
            // in before the first existing page with a higher number.
            int writenNumber = 0;
            using (var stream = new MemoryStream(ToByteArray(destFdocPart.GetStream())))
            using (var reader = XmlReader.Create(stream))
            using (XmlWriter writer = XmlWriter.Create(destFdocPart.GetStream(FileMode.Create),
                       new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true, CloseOutput = true }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("FixedDocument", "http://schemas.microsoft.com/xps/2005/06");

                do
                {
                    // At the closing root element, every new page beyond the last written number
                    // is appended. Continue goes on to the next Read and leaves the root to be
                    // closed after the loop.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("FixedDocument"))
                    {
                        foreach (var page in pagesToBeMoved.Where(p => p.DestinationPageNumber > writenNumber))
                        {
                            MergerHelper.WritePageContent(writer,
                                pageContents.FirstOrDefault(p => p.PageNumber == page.DestinationPageNumber).PageContentSource);
                        }

                        continue;
                    }
                    if (reader.Name != null && reader.Name.Equals("PageContent"))
                    {
                        var pageName = XpsReader.GetFileName(reader.GetAttribute("Source"));
                        // An existing entry's destination number is found by matching its file
                        // name against the collected page entries. Page names carry a destination
                        // prefix, so the match is unique. First throws if none matches.
                        var number =
                            pageContents.Where(p => XpsReader.GetFileName(p.PageContentSource).Equals(pageName))
                                .Select(p => p.PageNumber).First();

                        // Example: existing entries for 1, 2 and 5, with new pages 3, 4 and 6. At
                        // entry 5, pages 3 and 4 are written first, entry 5 follows, and 6 is
                        // appended at the end, giving 1 to 6 in order.
                        if (pagesToBeMoved.Any(p => p.DestinationPageNumber < number && p.DestinationPageNumber > writenNumber))
                        {
                            var tmp = writenNumber;
                            foreach (var page in pagesToBeMoved.Where(p =>
                                         p.DestinationPageNumber < number && p.DestinationPageNumber > tmp)
                                         .OrderBy(p => p.DestinationPageNumber))
                            {
                                MergerHelper.WritePageContent(writer,
                                    pageContents.FirstOrDefault(p => p.PageNumber == page.DestinationPageNumber).PageContentSource);
                                writer.WriteWhitespace("\n");
                                writenNumber = page.DestinationPageNumber;
                            }
                        }

                        MergerHelper.WriteElement(reader, writer);
                        writenNumber++;
                    }
                } while (reader.Read());

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        private void RewriteRelations(Stream sourceRelationStream, Stream destinationRelationStream,
            List<string> includedTypes)
        {
            // Only Relationship elements of the listed types are written, each with just Target,
            // Id and Type. Other attributes and all other nodes are dropped.
            using (XmlReader reader = XmlReader.Create(sourceRelationStream))
            using (XmlWriter writer = XmlWriter.Create(destinationRelationStream,
                new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true, CloseOutput = true }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");
                do
                {
                    if (reader.Name != null && reader.Name.Equals("Relationship"))
                        if (includedTypes.Contains(reader.GetAttribute("Type")))
                        {
                            writer.WriteStartElement("Relationship");
                            writer.WriteAttributeString("Target", reader.GetAttribute("Target"));
                            writer.WriteAttributeString("Id", reader.GetAttribute("Id"));
                            writer.WriteAttributeString("Type", reader.GetAttribute("Type"));
                            writer.WriteEndElement();
                        }
                } while (reader.Read());

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        private void RewriteRelations(Stream sourceRelationStream, Stream destinationRelationStream, List<string> includedTypes, Dictionary<string, string> conflictedResources, bool hasNumeration, Uri fontUri)
        {
            // The font relationship is written at most once, just before the first Relationship
            // element is handled. A source part with no Relationship elements therefore gets none.
            bool fontRelationWritten = false;
            bool isSkipFlag = false;
            using (XmlReader reader = XmlReader.Create(sourceRelationStream))
            using (XmlWriter writer = XmlWriter.Create(destinationRelationStream,
                new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = false, Indent = true, CloseOutput = true }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");

                do
                {
                    isSkipFlag = false;
                    if (reader.Name != null && reader.Name.Equals("Relationship"))
                    {
                        var id = reader.GetAttribute("Id");
                        if (!string.IsNullOrEmpty(id))
                        {
                            // Any source relationship with Id F0 is dropped, whether or not
                            // numbering is on, so the inserted font relationship is the only one
                            // with that Id.
                            if (id.Equals("F0"))
                            {
                                reader.MoveToElement();
                                reader.Skip();
                                isSkipFlag = true;
                                // Continue goes straight to the loop test. Because Skip has
                                // already advanced the reader, the test checks for the end of
                                // input instead of reading again.
                                continue;
                            }
                        }
                        if (hasNumeration && !fontRelationWritten)
                        {
                            writer.WriteStartElement("Relationship");
                            writer.WriteAttributeString("Target", fontUri.OriginalString);
                            writer.WriteAttributeString("Id", "F0");
                            writer.WriteAttributeString("Type", "http://schemas.microsoft.com/xps/2005/06/required-resource");
                            writer.WriteEndElement();
                            fontRelationWritten = true;
                        }
                        if (includedTypes.Contains(reader.GetAttribute("Type")))
                        {
                            writer.WriteStartElement("Relationship");
                            var target = reader.GetAttribute("Target");
                            // Targets are matched to renamed resources by file name alone, and the
                            // new URI replaces the whole target.
                            if (target != null && conflictedResources != null)
                            {
                                var resourceName = XpsReader.GetFileName(target);
                                // A target is redirected when a renamed resource has the same
                                // file name.
                                var key = conflictedResources.Keys.FirstOrDefault(r => XpsReader.GetFileName(r).Equals(resourceName));
                                if (key != null)
                                    target = conflictedResources[key];
                            }
                            writer.WriteAttributeString("Target", target);
                            writer.WriteAttributeString("Id", reader.GetAttribute("Id"));
                            writer.WriteAttributeString("Type", reader.GetAttribute("Type"));
                            writer.WriteEndElement();
                        }
                    }
                } while (isSkipFlag ? !reader.EOF : reader.Read());

                writer.WriteEndElement();
                writer.WriteEndDocument();

                writer.Flush();
            }
        }

        private static List<Bookmark> GetBookmarks(FixedDocInfo docInfo)
        {
            var result = new List<Bookmark>();

            foreach (var f in docInfo.FixedDocContents
                .Where(f => f.Metadata != null && f.Metadata.Equals(PUBLISHED_BY_PILOT)))
            {
                // One level-1 bookmark per marked content, at its first page. A content with no
                // pages gives page 0.
                result.Add(new Bookmark(f.Description, f.Description, f.Pages.FirstOrDefault(), 1));
            }

            return result;
        }

        private static List<Bookmark> GetBookmarksFromFixedDocInfo(FixedDocInfo docInfo)
        {
            var result = new List<Bookmark>();

            foreach (var f in docInfo.FixedDocContents
                .Where(f => f.Metadata != null && f.Metadata.Equals(PUBLISHED_BY_PILOT)))
            {
                // Builds the same list as GetBookmarks: a level-1 entry per marked content at its
                // first page.
                result.Add(new Bookmark(f.Description, f.Description, f.Pages.FirstOrDefault(), 1));
            }

            return result;
        }

        private void CreateFloatingLabelsPart(Package destPackage, string floatingLabels)
        {
            // The labels text is written as it is into the "/TextLabels.xml" part, opened through
            // XpsTools with the given identifier and content type.
            using (Stream outTextLabels = XpsTools.GetStreamInPackage(destPackage,
                       "urn:uuid:C955F1AE-C128-444C-BC17-460757C302C9",
                       "/TextLabels.xml",
                       "application/x-welletec.textlabels+xml",
                       true))
            using (StreamWriter writer = new StreamWriter(outTextLabels))
            {
                writer.Write(floatingLabels);
                writer.Flush();
            }
        }

        private void MergeFloatingGraphicLayerElements(Package destPackage, IList<GraphicLayerElement> floatingGraphicElements)
        {
            var graphicLayerStrategy = new GraphicLayerXpsPackagingStrategy(destPackage);
            // Iterates a copy of the input list. Each element's content is copied into a package
            // stream chosen by its content type and id.
            var noDuplicatesGraphicElements = floatingGraphicElements.ToList();
            foreach (var glElement in noDuplicatesGraphicElements)
            {
                using (Stream outGraphics =
                       graphicLayerStrategy.GetPackageStream(glElement.ContentType, glElement.ContentId, true))
                {
                    glElement.GraphicLayerElementContent.GetStream().CopyTo(outGraphics);
                }
            }
            using (Stream outGraphicInfo = XpsTools.GetStreamInPackage(destPackage,
                       "urn:uuid:A7CF14F5-317C-4AFF-888B-86B2EC3B1890",
                       "/graphicLayerElement.xml",
                       "application/x-welletec.graphicLayerElement+xml",
                       true))
            {
                // The element list itself is serialised as GraphicLayerElementSaveObj into
                // "/graphicLayerElement.xml" after all contents are stored.
                var serializer = new XmlSerializer(typeof(GraphicLayerElementSaveObj));
                serializer.Serialize(outGraphicInfo, new GraphicLayerElementSaveObj { GraphicLayerElements = new List<GraphicLayerElement>(floatingGraphicElements) });
            }
        }

        private DocumentContentStrategy DefineXpsContentStrategy()
        {
            // Flags are combined onto Standard. With graphic layers and barcodes enabled, the
            // result is Standard | EmbedGraphicLayer | EmbedBarcodes.
            var strategy = DocumentContentStrategy.Standard;
            if (_embedGraphicLayers)
                strategy |= DocumentContentStrategy.EmbedGraphicLayer;
            if (_embedTextLabels)
                strategy |= DocumentContentStrategy.EmbedTextLabel;
            if (_embedBarcodes)
                strategy |= DocumentContentStrategy.EmbedBarcodes;
            return strategy;
        }

        public void ApplyMergeSettings(IMergeSettings settings)
        {
            // The numbering settings must not be null, because their members are read right away.
            // Offsets are converted from millimetres so they match XPS page units.
            _numerationSettings = settings.NumerationSettings;
            _fontFamily = _numerationSettings.Font;
            _yOffset = MillimetreConverter.ToDpi(_numerationSettings.OffsetY);
            _xOffset = MillimetreConverter.ToDpi(_numerationSettings.OffsetX);
            _horizontalAlignment = _numerationSettings.HorizontalAlignment;
            _verticalAlignment = _numerationSettings.VerticalAlignment;
            _fontSize = _numerationSettings.FontSize;
            _embedGraphicLayers = settings.EmbedGraphicLayers;
            _embedTextLabels = settings.EmbedTextLabels;
            _embedBarcodes = settings.EmbedBarcodes;
        }

        /// <summary>
        /// Загружает закладки документа.
        /// </summary>
        /// <param name="filePath">Путь к документу.</param>
        public static List<Bookmark> LoadBookmarks(string filePath)
        {
            var bookmarks = new List<Bookmark>();
            using (var documentContext = new Welletec.Pilot.DataModifier.DocumentInfo(filePath).ToDocumentContext())
            using (var originalStream = documentContext.GetStream(DocumentUsageArea.Original))
            using (var tilesManager = new TilesManager(originalStream, documentContext.Strategy.DocumentKind))
            {
                // Each document kind's strategy provides its own loader, so XPS and PDF bookmarks
                // are read through one call.
                IBookmarkLoader loader = documentContext.Strategy.GetBookmarkLoader();

                bookmarks.AddRange(loader.LoadBookmarks(documentContext, tilesManager, CancellationToken.None));
            }
            return bookmarks;
        }

        /// <summary>
        /// Загружает структуру документа в xml-формате.
        /// </summary>
        /// <param name="filePath">Путь к документу.</param>
        private FixedDocInfo GetFixedDocInfo(string filePath)
        {
            // The file is opened with OpenOrCreate, so a missing path produces an empty file and
            // package instead of an exception.
            using (var fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            using (var package = Package.Open(fileStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                var docInfo = new FixedDocInfo
                {
                    FixedDocContents = new List<FixedDocContent>()
                };

                var serializer = new XmlSerializer(typeof(FixedDocInfo));
                if (XpsTools.IsDataFileExist(package, "/FixedDocInfo.xml", "/FixedDocInfo.xml",
                        "application/x-welletec.fixeddocinfo+xml"))
                {
                    using (var inFixedDocInfo = XpsTools.GetStreamInPackage(package,
                               "/FixedDocInfo.xml",
                               "/FixedDocInfo.xml",
                               "application/x-welletec.fixeddocinfo+xml",
                               false))
                    {
                        // If the part is missing or deserialises to something else, the empty map
                        // created above is returned.
                        if (serializer.Deserialize(inFixedDocInfo) is FixedDocInfo deserializedFixedDocInfo)
                            docInfo = deserializedFixedDocInfo;
                    }
                }

                return docInfo;
            }
        }

        internal static void WriteFixedDocInfo(string resultFilePath, FixedDocInfo docInfo)
        {
            using (var fileStream = File.Open(resultFilePath, FileMode.Open, FileAccess.ReadWrite))
            using (var package = Package.Open(fileStream, FileMode.Open, FileAccess.ReadWrite))
            {
                //save fixedDocInfo to dest Package
                var serializer = new XmlSerializer(typeof(FixedDocInfo));
                // The page map goes into the "/FixedDocInfo.xml" part, which is the same part
                // GetFixedDocInfo reads.
                using (var outFixedDocInfo = XpsTools.GetStreamInPackage(package,
                           "/FixedDocInfo.xml",
                           "/FixedDocInfo.xml",
                           "application/x-welletec.fixeddocinfo+xml",
                           true))
                using (var writer = new StreamWriter(outFixedDocInfo))
                {
                    serializer.Serialize(writer, docInfo);
                    writer.Flush();
                }
            }
        }

        public static void WriteInitialFixedDocInfo(string resultFilePath, string fileId, string filename = null)
        {
            if (string.IsNullOrEmpty(filename))
                filename = Path.GetFileName(resultFilePath);

            var isPdf = FileExtensionHelper.IsPdfAlike(resultFilePath);
            // The initial map has one marked content covering every page. For a 3-page file the
            // pages are [1,2,3], described by the given name or the file name.
            var docInfo = new FixedDocInfo
            {
                FixedDocContents = new List<FixedDocContent>
                                   {
                                       new FixedDocContent
                                       {
                                           Name = fileId,
                                           Pages = isPdf ? GetPdfPages(resultFilePath)
                                               : GetPages(PaperSizeHelper.GetPageCount(resultFilePath)),
                                           Metadata = PUBLISHED_BY_PILOT,
                                           Description = filename
                                       }
                                   }
            };

            if (isPdf)
            {
                WriteFixedDocInfoToPdf(resultFilePath, docInfo);
            }
            else
            {
                WriteFixedDocInfo(resultFilePath, docInfo);
            }
        }

        private (FixedDocInfo docInfo, int pageCount) GetPdfFixedDocInfoWithPageCount(string filePath)
        {
            var docInfo = new FixedDocInfo
            {
                FixedDocContents = new List<FixedDocContent>()
            };

            // A missing file is treated as having no pages and no stored map.
            if (!File.Exists(filePath))
                return (docInfo, 0);

            int pageCount = 0;
            try
            {
                using (var document = PdfReader.Open(filePath, PdfDocumentOpenMode.Import))
                {
                    pageCount = document.PageCount;

                    // The map is kept as a serialised XML string under the "/FixedDocInfoData"
                    // entry of the PDF info dictionary.
                    if (document.Info.Elements.ContainsKey("/FixedDocInfoData"))
                    {
                        var xmlData = document.Info.Elements.GetString("/FixedDocInfoData");
                        if (!string.IsNullOrEmpty(xmlData))
                        {
                            var serializer = new XmlSerializer(typeof(FixedDocInfo));
                            using (var stringReader = new StringReader(xmlData))
                            {
                                if (serializer.Deserialize(stringReader) is FixedDocInfo deserializedDocInfo)
                                {
                                    docInfo = deserializedDocInfo;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Any read or deserialisation error is swallowed. The page count or map read before
            // the failure is still returned, which can be a count with an empty map.
            return (docInfo, pageCount);
        }

        private FixedDocInfo GetPdfFixedDocInfo(string filePath)
        {
            return GetPdfFixedDocInfoWithPageCount(filePath).docInfo;
        }

        private static List<int> GetPageNumbers(int pageCount)
        {
            // Enumerable.Range gives 1..pageCount. A count of 0 gives an empty list, and a
            // negative count throws ArgumentOutOfRangeException.
            return Enumerable.Range(1, pageCount).ToList();
        }

        private static List<int> GetPdfPages(string pdfPath)
        {
            using (PdfDocument document = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Import))
            {
                return GetPageNumbers(document.PageCount);
            }
        }

        private static List<int> GetPages(int pageCount)
        {
            return GetPageNumbers(pageCount);
        }

        private List<PdfPageInfo> CreatePdfPageInfos(string pdfPath)
        {
            using (PdfDocument document = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Import))
            {
                return CreatePdfPageInfos(pdfPath, document.PageCount);
            }
        }

        private List<PdfPageInfo> CreatePdfPageInfos(string pdfPath, int pageCount)
        {
            // Every page starts mapped to its own number. The merge code then moves the
            // destination numbers.
            return Enumerable.Range(1, pageCount)
                .Select(n => new PdfPageInfo
                {
                    SourcePageNumber = n,
                    DestinationPageNumber = n,
                    FilePath = pdfPath
                })
                .ToList();
        }

        /// <summary>
        /// Структура для хранения информации о странице PDF
        /// </summary>
        private class PdfPageInfo
        {
            /// <summary>
            /// One-based page number in the file the page is read from.
            /// </summary>
            public int SourcePageNumber { get; set; }
            /// <summary>
            /// One-based position in the merged result. Pages are sorted by it before composing.
            /// </summary>
            public int DestinationPageNumber { get; set; }
            public string FilePath { get; set; }
        }

        private static void WriteFixedDocInfoToPdf(string pdfPath, FixedDocInfo docInfo)
        {
            try
            {
                // The info entry is replaced and the file saved over itself. Any failure is
                // swallowed, so the merge result stays usable without a stored map.
                using (var document = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Modify))
                {
                    var serializer = new XmlSerializer(typeof(FixedDocInfo));
                    using (var stringWriter = new StringWriter())
                    {
                        serializer.Serialize(stringWriter, docInfo);
                        document.Info.Elements.SetString("/FixedDocInfoData", stringWriter.ToString());

                        document.Save(pdfPath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static bool IsMatchingPilotContent(FixedDocContent content, string fileId)
        {
            // Both the id and the marker must match ordinally. A null content always fails,
            // because its metadata then compares with the non-null marker.
            return string.Equals(content?.Name, fileId, StringComparison.Ordinal) &&
                string.Equals(content?.Metadata, PUBLISHED_BY_PILOT, StringComparison.Ordinal);
        }

        private FileInfo CreateFileInfo(string filePath)
        {
            var fileInfo = new FileInfo(filePath, Path.GetFileName(filePath));
            using (var stream = File.OpenRead(fileInfo.FilePath))
            {
                var xpsPackage = Package.Open(stream, FileMode.Open, FileAccess.Read);
                // Each page's size comes from the XPS package. The one-based number serves as both
                // the source and the initial destination number.
                var sizes = XpsWriter.GetPageSizes(xpsPackage);
                for (int i = 0; i < sizes.Count; i++)
                {
                    fileInfo.AddPage(new PageInfo(null, fileInfo, i + 1)
                    {
                        PageWidth = sizes[i].Width,
                        PageHeight = sizes[i].Height,
                        DestinationPageNumber = i + 1
                    });
                }
            }

            return fileInfo;
        }

        private FixedDocInfo ProcessFixedDocInfo(string doc1, string fileId2, FileInfo fileInfo1, FileInfo fileInfo2)
        {
            // Reads the earlier result's stored map. An empty map means the new file is appended
            // after all of doc1's pages, with its content placed last.
            FixedDocInfo docInfo = GetFixedDocInfo(doc1);
            var existingDoc2Content = docInfo.FixedDocContents.FirstOrDefault(f =>
                f.Name.Equals(fileId2) && f.Metadata.Equals(PUBLISHED_BY_PILOT));
            var insertionIndex = docInfo.FixedDocContents.Count;
            if (existingDoc2Content is null || existingDoc2Content.Pages.Count < 1)
            {
                var destPageNumber = fileInfo1.PageInfos.Count + 1;
                foreach (var pageInfo in fileInfo2.PageInfos)
                {
                    pageInfo.DestinationPageNumber = destPageNumber++;
                }
            }
            else
            {
                // Replacement starts at the old first page of the file. With old pages [4,5,6] in
                // a 10-page result and 5 new pages, doc1 keeps 1,2,3,7,8,9,10, and the new pages
                // get 4 to 8.
                var destPageNumber = existingDoc2Content.Pages[0];
                var removedPagesOnDefaultPosition = fileInfo1.PageInfos.Where(pageInfo => !existingDoc2Content.Pages.Contains(pageInfo.DestinationPageNumber)).ToList();
                fileInfo1.PageInfos = removedPagesOnDefaultPosition;
                foreach (var pageInfo in fileInfo2.PageInfos)
                {
                    pageInfo.DestinationPageNumber = destPageNumber++;
                }

                var lastIdxDoc2 = existingDoc2Content.Pages.Last();
                var difCount = fileInfo2.PageInfos.Count - existingDoc2Content.Pages.Count;

                foreach (var pageInfo in fileInfo1.PageInfos)
                {
                    // Kept pages at or beyond the old last page continue numbering after the new
                    // block. In the example, 7,8,9,10 become 9,10,11,12.
                    if (pageInfo.DestinationPageNumber >= lastIdxDoc2)
                        pageInfo.DestinationPageNumber = destPageNumber++;
                }

                insertionIndex = docInfo.FixedDocContents.IndexOf(existingDoc2Content);
                docInfo.FixedDocContents.Remove(existingDoc2Content);

                foreach (var content in docInfo.FixedDocContents)
                {
                    // Every other content that starts at or after the old last page moves by the
                    // page difference (+2 in the example), so its stored pages match the new
                    // layout.
                    if (content.Pages.Count > 0 && content.Pages[0] >= lastIdxDoc2)
                    {
                        for (int i = 0; i < content.Pages.Count; i++)
                        {
                            content.Pages[i] += difCount;
                        }
                    }
                }
            }

            docInfo.FixedDocContents.Insert(insertionIndex,
                new FixedDocContent()
                {
                    Name = fileId2,
                    Pages = fileInfo2.PageInfos.Select(p => p.DestinationPageNumber).ToList(),
                    Metadata = PUBLISHED_BY_PILOT,
                    Description = fileInfo2.FileName
                });
            return docInfo;
        }
    }
}
