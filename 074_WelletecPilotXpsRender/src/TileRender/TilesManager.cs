/*
 * Wraps one natively opened document and serves everything the viewer asks of its pages: sizes,
 * rendered pages and tiles, text hit tests, selection, search, tables, geometry, recognition,
 * annotations and layers. Every page operation first goes through GetOpenedPage, which maps the
 * manager's page number through _pageIndices and opens the native page on first use under _locker;
 * the native call that follows also takes _locker. Inputs and outputs pass through pinned or
 * HGlobal buffers that are released in finally blocks, and native results are copied into managed
 * arrays or frozen bitmaps before they are freed. Dispose drops the text pages and then the
 * document, and every later call throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// ITilesManager over the native renderer (RenderLibrary): the document is read from the
    /// stream into a pinned buffer and opened once; pages are opened on first use and stay open
    /// until Dispose. filteredPageIndices maps the manager's page numbers to the document's.
    /// Native calls are serialized: the engine's document handle is not thread-safe.
    /// </summary>
    public class TilesManager : ITilesManager
    {
        /// <summary>
        /// Size of the buffer the engine writes error text into; ReadError decodes it up to the
        /// first zero byte.
        /// </summary>
        private const int ERROR_BUFFER_SIZE = 1024;
        /// <summary>
        /// Upper bound on the quads one selection or area highlight can return; ReadQuads trims the
        /// array to the count the engine reports.
        /// </summary>
        private const int MAX_QUADS = 4096;
        private const int LAYER_NAME_SIZE = 512;
        private const int ANNOT_ID_SIZE = 256;
        /// <summary>
        /// Bgra32 pixels: a bitmap 100 pixels wide has a stride of 400 bytes.
        /// </summary>
        private const int BYTES_PER_PIXEL = 4;

        private readonly ILog _logger = LogManager.GetLogger(typeof(TilesManager));
        private readonly object _locker = new object();
        /// <summary>
        /// Only the asynchronous LoadPage goes through this queue; each queued task yields the
        /// page's width and height.
        /// </summary>
        private readonly RenderTaskQueue<(int, int)> _loadQueue = new RenderTaskQueue<(int, int)>();
        private readonly NativeDocument _document;
        private readonly int[] _pageIndices;
        private readonly bool _loadText;
        /// <summary>
        /// Indexed by the manager's page number, not the document's; (0, 0) means the size hasn't
        /// been read yet.
        /// </summary>
        private readonly (int width, int height)[] _pageSizes;
        /// <summary>
        /// The layer list as last read; ApplyLayersAsync matches against it and reads the list
        /// itself when none has been read.
        /// </summary>
        private IReadOnlyList<DocumentLayer> _layers;
        private bool _isDisposed;

        public TilesManager(Stream stream, bool loadText)
            : this(stream, DocumentKind.Xps, null, loadText, true, null)
        {
        }

        public TilesManager(Stream stream, DocumentKind documentKind = DocumentKind.Xps, int[] filteredPageIndices = null,
            bool loadText = true, bool readAll = true, string password = null, bool loadLinks = true)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            _loadText = loadText;
            LoadLinks = loadLinks;
            // The whole stream is copied: the engine reads from the pinned buffer for the life of
            // the document, so the caller may close its stream at once.
            byte[] data;
            // With readAll on a seekable stream the copy starts at the beginning; otherwise it
            // starts wherever the stream's position is.
            if (stream.CanSeek && readAll)
                stream.Position = 0;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }

            // The data stays pinned while the document lives: on success the handle goes into
            // NativeDocument, and on failure the catch block frees it.
            var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var pageCount = 0;
            var errorBuffer = new byte[ERROR_BUFFER_SIZE];
            var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            try
            {
                IntPtr docPtr;
                if (password == null)
                {
                    docPtr = RenderLibrary.open_document_with_stream(dataHandle.AddrOfPinnedObject(), data.Length,
                        ref pageCount, documentKind, errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                }
                else
                {
                    // A failed open that reports a needed password throws
                    // DocumentPasswordException; any other failure falls through to the
                    // RenderException below.
                    var needsPassword = 0;
                    using (var pass = new Utf8EncodedString(password))
                    {
                        docPtr = RenderLibrary.open_protected_document_with_stream(dataHandle.AddrOfPinnedObject(), data.Length,
                            ref pageCount, documentKind, pass.Address, ref needsPassword, errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                    }

                    if (docPtr == IntPtr.Zero && needsPassword != 0)
                        throw new DocumentPasswordException(ReadError(errorBuffer));
                }

                if (docPtr == IntPtr.Zero)
                    throw new RenderException(ReadError(errorBuffer));

                _document = new NativeDocument(docPtr, pageCount, dataHandle);
            }
            catch
            {
                if (_document == null && dataHandle.IsAllocated)
                    dataHandle.Free();
                throw;
            }
            finally
            {
                errorHandle.Free();
            }

            // Out-of-range indices are dropped while order and duplicates are kept: with 5
            // document pages, [4, 7, 1] gives [4, 1], so PageCount is 2 and manager page 0 is
            // document page 4. A null or empty filter gives all pages.
            _pageIndices = filteredPageIndices != null && filteredPageIndices.Length > 0
                ? filteredPageIndices.Where(i => i >= 0 && i < pageCount).ToArray()
                : Enumerable.Range(0, pageCount).ToArray();
            // Every size starts as (0, 0) and is filled in as pages are measured or opened.
            _pageSizes = new (int, int)[_pageIndices.Length];
        }

        /// <summary>
        /// Counts the filtered pages, which can be fewer than the document has.
        /// </summary>
        public int PageCount => _pageIndices.Length;

        public RenderMode RenderMode { get; set; }

        public int LayersVersion { get; private set; }

        /// <summary>
        /// False: pages are opened without reading their links.
        /// </summary>
        private bool LoadLinks { get; }

        /// <summary>
        /// Asks the engine to convert the document's colours for printing.
        /// </summary>
        public void PreparePrintColors()
        {
            lock (_locker)
            {
                CheckDisposed();
                RenderLibrary.prepare_print_colors(_document.DocPtr);
            }
        }

        public Task<(int width, int height)> LoadPage(int pageNumber, CancellationToken cancellationToken)
        {
            // The page opens on the load queue, with text read unless the manager was built with
            // loadText false.
            return _loadQueue.Enqueue(() => OpenPage(pageNumber, !_loadText), cancellationToken);
        }

        public void LoadPage(int pageNumber, ref int width, ref int height, CancellationToken cancellationToken)
        {
            // Cancellation is checked only before opening; once OpenPage starts it runs to the
            // end.
            cancellationToken.ThrowIfCancellationRequested();
            (width, height) = OpenPage(pageNumber, !_loadText);
        }

        /// <summary>
        /// Here the caller chooses skipText, but for a page that is already open it has no effect
        /// and the cached size comes back.
        /// </summary>
        public void LoadPage(int pageNumber, ref int width, ref int height, bool skipText)
        {
            (width, height) = OpenPage(pageNumber, skipText);
        }

        public void LoadPage(int pageNumber, bool skipText)
        {
            OpenPage(pageNumber, skipText);
        }

        public (int width, int height) GetPageSize(int pageNumber)
        {
            lock (_locker)
            {
                CheckDisposed();
                // The cache is indexed by the manager's page number, while the engine gets the
                // mapped document index.
                var size = _pageSizes[pageNumber];
                if (size.width != 0 || size.height != 0)
                    return size;

                // The size is read without opening the page; it is kept for later calls.
                int width = 0, height = 0;
                var errorBuffer = new byte[ERROR_BUFFER_SIZE];
                var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
                try
                {
                    RenderLibrary.load_page_size(_document.DocPtr, _pageIndices[pageNumber], ref width, ref height,
                        errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                }
                finally
                {
                    errorHandle.Free();
                }

                // If the engine reports (0, 0), nothing useful is cached and the next call asks
                // the engine again.
                return _pageSizes[pageNumber] = (width, height);
            }
        }

        public IReadOnlyList<(int width, int height)> GetPageSizes()
        {
            // Measures the pages one by one, each call taking the lock separately.
            return Enumerable.Range(0, PageCount).Select(GetPageSize).ToList();
        }

        public BitmapSource GetPage(Tile page, bool isPrinting)
        {
            var nativePage = GetOpenedPage(page.PageNum);
            var (width, height) = (page.Width, page.Height);
            var pageSize = GetPageSize(page.PageNum);
            // Scale is the requested pixel width over the page width: a page 612 wide drawn 1224
            // pixels wide gets 2. Height doesn't enter into it, and page.Scale is used only when
            // the page width is unknown.
            var scale = pageSize.width == 0 ? (float)page.Scale : (float)width / pageSize.width;
            return Render(width, height, buffer => isPrinting
                ? RenderLibrary.render_page_for_printing(buffer, nativePage.PagePtr, scale, width, height)
                : RenderLibrary.render_page(buffer, nativePage.PagePtr, scale, width, height));
        }

        public BitmapSource GetTile(Tile tile, CancellationToken cancellationToken, int dpi = 96, bool isPrinting = false)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The page is opened first if needed; the scale then follows the rule below, so a tile
            // scale of 1.5 at 192 dpi gives 3.
            var nativePage = GetOpenedPage(tile.PageNum);
            // The tile scale is in WPF units; other resolutions scale it by dpi/96.
            var scale = (float)(tile.Scale * dpi / 96.0);
            var cookie = new Cookie();
            var cookieHandle = GCHandle.Alloc(cookie, GCHandleType.Pinned);
            try
            {
                // On cancellation the callback writes 1 into the first int of the pinned cookie,
                // where the running render call can see it. The registration is disposed before
                // the finally block frees the pin, so the callback can't write after the handle is
                // gone.
                using (cancellationToken.Register(() => Marshal.WriteInt32(cookieHandle.AddrOfPinnedObject(), 1)))
                {
                    var image = Render(tile.Width, tile.Height, buffer => isPrinting
                        ? RenderLibrary.render_tile_for_printing(buffer, nativePage.PagePtr, scale, tile.Left, tile.Top, tile.Width, tile.Height, cookieHandle.AddrOfPinnedObject())
                        : RenderLibrary.render_tile(buffer, nativePage.PagePtr, scale, tile.Left, tile.Top, tile.Width, tile.Height, cookieHandle.AddrOfPinnedObject()));
                    // Whatever a cancelled render produced is thrown away by throwing here.
                    cancellationToken.ThrowIfCancellationRequested();
                    return image;
                }
            }
            finally
            {
                cookieHandle.Free();
            }
        }

        public BitmapSource GetPrintTile(Tile tile, int dpi)
        {
            // Printing tiles can't be cancelled and always take the print render path.
            return GetTile(tile, CancellationToken.None, dpi, true);
        }

        public HitTestResult HitTestText(int pageNumber, float x, float y)
        {
            var nativePage = GetOpenedPage(pageNumber);
            var result = HitTestResult.None;
            // Text hit testing needs the structured text; a page opened without text reports None
            // for text but can still report a link.
            if (nativePage.STextPagePtr != IntPtr.Zero)
            {
                lock (_locker)
                    result = (HitTestResult)RenderLibrary.hit_test_text(nativePage.STextPagePtr, x, y);
            }

            // Links are tested in managed code against the list read when the page was opened, and
            // the Link flag is OR-ed onto the text result.
            if (nativePage.Links != null && nativePage.Links.Any(l => l.ActiveArea.Contains(new Point2D(x, y))))
                result |= HitTestResult.Link;
            return result;
        }

        public DocumentLink GetDocumentLink(int pageNumber, float x, float y)
        {
            var nativePage = GetOpenedPage(pageNumber);
            // The first link whose area contains the point; null when no link contains it.
            return nativePage.Links?.FirstOrDefault(l => l.ActiveArea.Contains(new Point2D(x, y)));
        }

        public FZRectangle GetImageBounds(int pageNumber, float x, float y)
        {
            var nativePage = GetOpenedPage(pageNumber);
            var bounds = Marshal.AllocHGlobal(Marshal.SizeOf<FZRectangle>());
            try
            {
                lock (_locker)
                {
                    // A zero return means there is no image at the point, which is reported as the
                    // default rectangle.
                    if (RenderLibrary.get_page_image_bounds(_document.DocPtr, nativePage.PagePtr, x, y, bounds) == 0)
                        return default(FZRectangle);
                }

                return Marshal.PtrToStructure<FZRectangle>(bounds);
            }
            finally
            {
                Marshal.FreeHGlobal(bounds);
            }
        }

        public BitmapSource GetImage(int pageNumber, float x, float y, FZRectangle crop)
        {
            var nativePage = GetOpenedPage(pageNumber);
            var cropPtr = Marshal.AllocHGlobal(Marshal.SizeOf<FZRectangle>());
            var errorBuffer = new byte[ERROR_BUFFER_SIZE];
            var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            try
            {
                // The crop rectangle is copied into unmanaged memory for the call and freed in the
                // outer finally.
                Marshal.StructureToPtr(crop, cropPtr, false);
                int width = 0, height = 0;
                IntPtr pixels;
                lock (_locker)
                {
                    pixels = RenderLibrary.copy_page_image(_document.DocPtr, nativePage.PagePtr, x, y, cropPtr,
                        ref width, ref height, errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                }

                // No pixels means no image at the point, so null is returned and there is nothing
                // to free.
                if (pixels == IntPtr.Zero)
                    return null;
                try
                {
                    // BitmapSource.Create copies the native pixels, so free_page_image can release
                    // them in the finally right after; Freeze lets the image be used from other
                    // threads.
                    var image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels,
                        width * height * BYTES_PER_PIXEL, width * BYTES_PER_PIXEL);
                    image.Freeze();
                    return image;
                }
                finally
                {
                    RenderLibrary.free_page_image(pixels);
                }
            }
            finally
            {
                errorHandle.Free();
                Marshal.FreeHGlobal(cropPtr);
            }
        }

        public Quad2D[] GetSelectionQuads(int pageNumber, float x1, float y1, float x2, float y2)
        {
            var nativePage = GetOpenedPage(pageNumber);
            // Without structured text there is nothing to select, so the result is empty rather
            // than an error.
            if (nativePage.STextPagePtr == IntPtr.Zero)
                return Array.Empty<Quad2D>();
            return ReadQuads((quads, count) => RenderLibrary.highlight_selection(_document.DocPtr, nativePage.STextPagePtr, x1, y1, x2, y2, quads, count));
        }

        public Quad2D SnapSelection(int pageNumber, float x, float y, out Point2D a, out Point2D b)
        {
            var nativePage = GetOpenedPage(pageNumber);
            // a and b get defaults first so they are set even when the page has no text.
            a = default(Point2D);
            b = default(Point2D);
            if (nativePage.STextPagePtr == IntPtr.Zero)
                return default(Quad2D);
            lock (_locker)
                return RenderLibrary.snap_selection(_document.DocPtr, nativePage.STextPagePtr, x, y, ref a, ref b);
        }

        public void CopySelection(int pageNumber, float x1, float y1, float x2, float y2)
        {
            var nativePage = GetOpenedPage(pageNumber);
            if (nativePage.STextPagePtr == IntPtr.Zero)
                return;
            lock (_locker)
                RenderLibrary.copy_selection(_document.DocPtr, nativePage.STextPagePtr, x1, y1, x2, y2, 1);
        }

        public PageTable GetTableAt(int pageNumber, float x, float y)
        {
            // Only the first table whose bounds contain the point is returned, with its cells; the
            // result is null when the point lies in no table.
            return ReadTables(pageNumber, (result, width, height) =>
            {
                var text = ReadTableChars(result, out var quads);
                RenderLibrary.table_result_tables(result, out var tableRects, out var tableGrids, out var tableCount,
                    out var cellsPtr, out var cellRectsPtr, out var cellCount, out _, out _);
                // Flat arrays from the engine: four floats per table rectangle, two ints per table
                // grid giving rows then columns, five ints per cell and four floats per cell
                // rectangle.
                var rects = CopyFloats(tableRects, tableCount * 4);
                var grids = CopyInts(tableGrids, tableCount * 2);
                var cells = CopyInts(cellsPtr, cellCount * 5);
                var cellRects = CopyFloats(cellRectsPtr, cellCount * 4);
                for (var t = 0; t < tableCount; t++)
                {
                    var bounds = new FZRectangle(rects[t * 4], rects[t * 4 + 1], rects[t * 4 + 2], rects[t * 4 + 3]);
                    // Built without cells only to test containment; the table that is returned is
                    // built again with its cells.
                    var table = new PageTable(bounds, grids[t * 2], grids[t * 2 + 1], Array.Empty<TableCell>());
                    if (!table.Contains(x, y))
                        continue;

                    var tableCells = new List<TableCell>();
                    for (var c = 0; c < cellCount; c++)
                    {
                        // A cell's first int is its table index, so only the cells of table t are
                        // kept.
                        if (cells[c * 5] != t)
                            continue;
                        var cellBounds = new FZRectangle(cellRects[c * 4], cellRects[c * 4 + 1], cellRects[c * 4 + 2], cellRects[c * 4 + 3]);
                        tableCells.Add(new TableCell(cells[c * 5 + 1], cells[c * 5 + 2], cells[c * 5 + 3], cells[c * 5 + 4],
                            cellBounds, CellText(text, quads, cellBounds)));
                    }

                    return new PageTable(bounds, table.Rows, table.Columns, tableCells);
                }

                return null;
            });
        }

        /// <summary>
        /// The text and tables of a page as the comparer reads them: three ints a character (code
        /// point, ordinal, text object), eight floats a character quad, five ints a table cell
        /// (table, row, column, row span, column span) and four floats a cell rectangle.
        /// </summary>
        public Task<ComparisonTextPage> ReadComparisonPageAsync(int pageNumber, CancellationToken cancellationToken)
        {
            // The token only stops the task from starting; once ReadTables runs, it goes to the
            // end.
            return Task.Run(() => ReadTables(pageNumber, (result, width, height) =>
            {
                RenderLibrary.table_result_chars(result, out var charsPtr, out var quadsPtr, out var charCount);
                RenderLibrary.table_result_tables(result, out _, out _, out _, out var cellsPtr, out var cellRectsPtr, out var cellCount, out _, out _);
                // Every array is copied inside the callback, before ReadTables frees the native
                // result.
                return new ComparisonTextPage(CopyInts(charsPtr, charCount * 3), CopyFloats(quadsPtr, charCount * 8),
                    CopyInts(cellsPtr, cellCount * 5), CopyFloats(cellRectsPtr, cellCount * 4), width, height);
            }), cancellationToken);
        }

        public PageGeometry GetPageGeometry(int pageNumber)
        {
            var nativePage = GetOpenedPage(pageNumber);
            var errorBuffer = new byte[ERROR_BUFFER_SIZE];
            var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            try
            {
                lock (_locker)
                {
                    var geometry = RenderLibrary.read_page_geometry(_document.DocPtr, nativePage.PagePtr, errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                    // A page with no geometry gives PageGeometry.Empty, not an error.
                    if (geometry == IntPtr.Zero)
                        return PageGeometry.Empty;
                    try
                    {
                        RenderLibrary.page_geometry_data(geometry, out var segmentsPtr, out var segmentCount, out var centersPtr, out var centerCount);
                        // The engine gives straight segments (x1, y1, x2, y2) of hairline width:
                        // both ends count as vertices.
                        var vertices = Enumerable.Repeat((byte)3, segmentCount).ToArray();
                        // Segments take four floats each, widths are a zeroed array with one float
                        // per segment, and centres take two floats each; everything is copied
                        // before free_page_geometry runs.
                        return new PageGeometry(CopyFloats(segmentsPtr, segmentCount * 4), vertices, new float[segmentCount],
                            CopyFloats(centersPtr, centerCount * 2));
                    }
                    finally
                    {
                        RenderLibrary.free_page_geometry(geometry);
                    }
                }
            }
            finally
            {
                errorHandle.Free();
            }
        }

        public Quad2D[] GetAreaQuads(int pageNumber, FZRectangle area)
        {
            var nativePage = GetOpenedPage(pageNumber);
            if (nativePage.STextPagePtr == IntPtr.Zero)
                return Array.Empty<Quad2D>();
            return ReadQuads((quads, count) => RenderLibrary.highlight_area(_document.DocPtr, nativePage.STextPagePtr, area.X0, area.Y0, area.X1, area.Y1, quads, count));
        }

        public void CopyArea(int pageNumber, FZRectangle area)
        {
            var nativePage = GetOpenedPage(pageNumber);
            if (nativePage.STextPagePtr == IntPtr.Zero)
                return;
            lock (_locker)
                RenderLibrary.copy_area(_document.DocPtr, nativePage.STextPagePtr, area.X0, area.Y0, area.X1, area.Y1, 1);
        }

        public Outline GetOutline()
        {
            lock (_locker)
            {
                CheckDisposed();
                // The outline is built while the lock is held, so it reads the document under the
                // same serialization as the other native calls.
                return new Outline(_document);
            }
        }

        public async Task<IReadOnlyList<TextSearchResult>> SearchText(int pageNumber, string text, bool matchCase, bool matchWholeWord)
        {
            var results = new List<TextSearchResult>();
            // An empty search text gives an empty list without opening the page.
            if (string.IsNullOrEmpty(text))
                return results;

            var page = await LoadSTextPage(pageNumber);
            // A page without structured text has nothing to search.
            if (page == null)
                return results;

            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (var block in page.OfType<STextParagraph>())
            {
                // A paragraph's lines are joined with no separator, so a match may span a line
                // break.
                var chars = block.Lines.SelectMany(l => l).ToList();
                var blockText = string.Concat(chars.Select(c => c.Character));
                // One character a code point: the offsets index chars as well as the text only
                // while every character is one UTF-16 unit, so the chars list is searched.
                var offset = 0;
                // Matches don't overlap: after a hit the search resumes at its end, so "aa" in
                // "aaa" is found once, at 0.
                while ((offset = blockText.IndexOf(text, offset, comparison)) >= 0)
                {
                    var end = offset + text.Length;
                    // The whole-word test looks at the characters just before and just after the
                    // match: "cat" in "concat" is rejected because 'n' precedes it, while the
                    // start or end of the text counts as a boundary.
                    if (!matchWholeWord || (IsWordBoundary(blockText, offset - 1) && IsWordBoundary(blockText, end)))
                    {
                        // The result quad runs from the first character's left edge to the last
                        // character's right edge; Math.Min keeps both indices inside chars.
                        var first = chars[Math.Min(offset, chars.Count - 1)].BoundingQuad;
                        var last = chars[Math.Min(end - 1, chars.Count - 1)].BoundingQuad;
                        results.Add(new TextSearchResult(blockText, new Quad2D(first.Ll, first.Ul, last.Ur, last.Lr), pageNumber, offset));
                    }

                    offset = end;
                }
            }

            return results;
        }

        public Task<STextPage> LoadSTextPage(int pageNumber)
        {
            // The page is opened on the thread pool; the result is null when the page was opened
            // without text or the engine gave none.
            return Task.Run(() =>
            {
                var nativePage = GetOpenedPage(pageNumber);
                return nativePage.STextPage;
            });
        }

        public RecognitionResult RecognizePageText(int pageNumber, string language, string dataDirectory, CancellationToken cancellationToken)
        {
            var nativePage = GetOpenedPage(pageNumber);
            var errorBuffer = new byte[ERROR_BUFFER_SIZE];
            var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            var cancel = Marshal.AllocHGlobal(sizeof(int));
            var bounds = Marshal.AllocHGlobal(Marshal.SizeOf<FZRectangle>());
            // The cancel flag is an int in unmanaged memory that the recognizer can read while it
            // runs; it starts at 0 and the token's callback sets it to 1.
            Marshal.WriteInt32(cancel, 0);
            try
            {
                using (cancellationToken.Register(() => Marshal.WriteInt32(cancel, 1)))
                using (var lang = new Utf8EncodedString(language ?? string.Empty))
                using (var dir = new Utf8EncodedString(dataDirectory ?? string.Empty))
                {
                    int resolution = 0, nothing = 0;
                    IntPtr job;
                    lock (_locker)
                        job = RenderLibrary.begin_page_recognition(_document.DocPtr, nativePage.PagePtr, 300, ref resolution, ref nothing,
                            errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                    // Checked before the job pointer: a page with nothing to recognize gives its
                    // own result even when no job was created.
                    if (nothing != 0)
                        return RecognitionResult.NothingToRecognize;
                    if (job == IntPtr.Zero)
                        return RecognitionResult.Failed;
                    try
                    {
                        // Recognition runs outside _locker, so other calls on this manager can go
                        // ahead while it works; only beginning the job and attaching its text take
                        // the lock.
                        var text = RenderLibrary.run_page_recognition(job, lang.Address, dir.Address, cancel, bounds,
                            errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                        // A cancelled run counts as failed even if it returned text.
                        if (text == IntPtr.Zero || cancellationToken.IsCancellationRequested)
                            return RecognitionResult.Failed;

                        lock (_locker)
                        {
                            // The recognized text joins the page's structured text, so search and
                            // selection see it.
                            var blockCount = 0;
                            var sTextPage = RenderLibrary.attach_recognized_text(job, nativePage.PagePtr, text, ref blockCount);
                            if (sTextPage != IntPtr.Zero)
                            {
                                var pages = _document.Pages;
                                var index = _pageIndices[pageNumber];
                                // The page's text pointer and managed text page are replaced, so
                                // later hit tests, selection and search use the recognized text.
                                pages[index].STextPagePtr = sTextPage;
                                pages[index].STextPage = new STextPage(sTextPage, blockCount);
                            }
                        }

                        return RecognitionResult.Recognized;
                    }
                    finally
                    {
                        // Ends the job on every path once it was created, including failure and
                        // cancellation.
                        RenderLibrary.end_page_recognition(job);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bounds);
                Marshal.FreeHGlobal(cancel);
                errorHandle.Free();
            }
        }

        public IReadOnlyList<PdfAnnotation> GetAnnotations(int pageNumber)
        {
            var nativePage = GetOpenedPage(pageNumber);
            // The list read when the page was opened and refreshed after a successful move or
            // delete; never null.
            return nativePage.Annotations ?? (IReadOnlyList<PdfAnnotation>)Array.Empty<PdfAnnotation>();
        }

        public bool SetAnnotationPosition(int pageNumber, string annotId, double x, double y)
        {
            return WithAnnotation(pageNumber, annotId, (pagePtr, annot) =>
            {
                if (RenderLibrary.pdf_annot_get_bounds(_document.DocPtr, annot, out var rect) != 0)
                    return false;
                // The size is kept and only the origin moves: bounds 100 wide and 50 high moved to
                // (10, 20) become (10, 20, 110, 70).
                var moved = new FZRectangle(x, y, x + rect.Width, y + rect.Height);
                return RenderLibrary.pdf_annot_set_bounds(_document.DocPtr, annot, moved) == 0;
            });
        }

        public bool DeleteAnnotation(int pageNumber, string annotId)
        {
            return WithAnnotation(pageNumber, annotId, (pagePtr, annot) => RenderLibrary.pdf_annot_delete(_document.DocPtr, pagePtr, annot) == 0);
        }

        public int GetPdfPageRotationAngle(int pageNumber)
        {
            lock (_locker)
            {
                CheckDisposed();
                // A failed query reports 0 degrees.
                return RenderLibrary.pdf_get_page_rotation(_document.DocPtr, _pageIndices[pageNumber], out var angle) == 0 ? angle : 0;
            }
        }

        public Task<IReadOnlyList<DocumentLayer>> GetLayersAsync()
        {
            return Task.Run(() =>
            {
                lock (_locker)
                {
                    CheckDisposed();
                    // The list read is also stored for ApplyLayersAsync.
                    return _layers = ReadLayers();
                }
            });
        }

        public Task<IReadOnlyList<DocumentLayer>> SetLayersVisibleAsync(IReadOnlyCollection<int> indexes, bool visible)
        {
            return Task.Run(() =>
            {
                lock (_locker)
                {
                    CheckDisposed();
                    // indexes are the engine's layer indexes, as carried by DocumentLayer.Index.
                    foreach (var index in indexes)
                        RenderLibrary.set_layer_visible(_document.DocPtr, index, visible ? 1 : 0);
                    // Open pages are refreshed and LayersVersion raised before the new layer list
                    // is read.
                    RefreshPageLayers();
                    return _layers = ReadLayers();
                }
            });
        }

        public Task ApplyLayersAsync(IReadOnlyList<DocumentLayer> layers)
        {
            return Task.Run(() =>
            {
                lock (_locker)
                {
                    CheckDisposed();
                    var current = _layers ?? ReadLayers();
                    // Fields paired under one name take the same visibility.
                    foreach (var layer in layers)
                    {
                        // A layer matches by index or by equal kind and name: if two entries of
                        // the same kind are both named "Walls", applying either one with IsVisible
                        // false hides both.
                        foreach (var same in current.Where(l => l.Index == layer.Index || (l.Kind == layer.Kind && l.Name == layer.Name)))
                            RenderLibrary.set_layer_visible(_document.DocPtr, same.Index, layer.IsVisible ? 1 : 0);
                    }

                    RefreshPageLayers();
                    _layers = ReadLayers();
                }
            });
        }

        public void Dispose()
        {
            lock (_locker)
            {
                // Repeat calls return at once; the flag set under the lock makes every later
                // CheckDisposed throw.
                if (_isDisposed)
                    return;
                _isDisposed = true;
                // Text pages are dropped before the document they belong to is disposed.
                foreach (var page in _document.Pages)
                {
                    if (page.STextPagePtr != IntPtr.Zero)
                        RenderLibrary.drop_page_text(_document.DocPtr, page.STextPagePtr);
                }

                _document.Dispose();
            }
        }

        private (int, int) OpenPage(int pageNumber, bool skipText)
        {
            lock (_locker)
            {
                CheckDisposed();
                var index = _pageIndices[pageNumber];
                var pages = _document.Pages;
                // An open page returns its cached size at once whatever skipText is, so text is
                // read only at first opening or attached through recognition.
                if (pages[index].PagePtr != IntPtr.Zero)
                    return _pageSizes[pageNumber];

                int width = 0, height = 0;
                var errorBuffer = new byte[ERROR_BUFFER_SIZE];
                var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
                try
                {
                    // The last argument asks the engine to skip text; it is 1 exactly when
                    // skipText is true.
                    var pagePtr = RenderLibrary.open_page(_document.DocPtr, index, ref width, ref height,
                        errorHandle.AddrOfPinnedObject(), errorBuffer.Length, skipText ? 1 : 0);
                    if (pagePtr == IntPtr.Zero)
                        throw new RenderException(ReadError(errorBuffer));

                    var page = new NativePage { PagePtr = pagePtr };
                    if (!skipText)
                    {
                        var blockCount = 0;
                        // The structured text is opened only when text is wanted; a null pointer
                        // leaves STextPage null, and text features then return empty results.
                        page.STextPagePtr = RenderLibrary.open_stext_page(_document.DocPtr, pagePtr, ref blockCount);
                        if (page.STextPagePtr != IntPtr.Zero)
                            page.STextPage = new STextPage(page.STextPagePtr, blockCount);
                    }

                    // Links are read only when the manager was built with loadLinks; otherwise the
                    // list is empty, not null.
                    page.Links = LoadLinks ? ReadLinks(pagePtr) : Array.Empty<DocumentLink>();
                    page.Annotations = ReadAnnotations(pagePtr);
                    // The page is stored only after every step succeeded, so after a failed open
                    // the slot still reads as unopened and the next call tries again.
                    pages[index] = page;
                }
                finally
                {
                    errorHandle.Free();
                }

                // The size reported at opening overwrites any cached size.
                return _pageSizes[pageNumber] = (width, height);
            }
        }

        private NativePage GetOpenedPage(int pageNumber)
        {
            // The lock is reentrant, so OpenPage can take it again from inside.
            lock (_locker)
            {
                CheckDisposed();
                // A page first reached this way opens with the manager's default text setting.
                if (_document.Pages[_pageIndices[pageNumber]].PagePtr == IntPtr.Zero)
                    OpenPage(pageNumber, !_loadText);
                return _document.Pages[_pageIndices[pageNumber]];
            }
        }

        private IReadOnlyList<DocumentLink> ReadLinks(IntPtr pagePtr)
        {
            var firstLink = IntPtr.Zero;
            var count = RenderLibrary.count_links(_document.DocPtr, pagePtr, ref firstLink);
            // No links, or no first link, gives an empty list and nothing to drop.
            if (count <= 0 || firstLink == IntPtr.Zero)
                return Array.Empty<DocumentLink>();
            try
            {
                var links = new IntPtr[count];
                var uriLengths = new int[count];
                var linksHandle = GCHandle.Alloc(links, GCHandleType.Pinned);
                var lengthsHandle = GCHandle.Alloc(uriLengths, GCHandleType.Pinned);
                try
                {
                    // The engine writes one pointer and one URI length per link into the pinned
                    // arrays.
                    RenderLibrary.load_links(firstLink, linksHandle.AddrOfPinnedObject(), lengthsHandle.AddrOfPinnedObject());
                }
                finally
                {
                    linksHandle.Free();
                    lengthsHandle.Free();
                }

                // Every DocumentLink is built before the finally block drops the native links.
                return links.Select((link, i) => new DocumentLink(_document.DocPtr, link, uriLengths[i])).ToArray();
            }
            finally
            {
                RenderLibrary.drop_links(_document.DocPtr, firstLink);
            }
        }

        private List<PdfAnnotation> ReadAnnotations(IntPtr pagePtr)
        {
            var result = new List<PdfAnnotation>();
            foreach (var annot in GetAnnotationPointers(pagePtr))
            {
                // Annotations whose bounds can't be read are left out of the list.
                if (RenderLibrary.pdf_annot_get_bounds(_document.DocPtr, annot, out var rect) == 0)
                    result.Add(new PdfAnnotation(ReadAnnotationId(annot), rect));
            }

            return result;
        }

        private IntPtr[] GetAnnotationPointers(IntPtr pagePtr)
        {
            // A failed count, or a count of zero or less, gives no pointers.
            if (RenderLibrary.pdf_get_annot_count(_document.DocPtr, pagePtr, out var count) != 0 || count <= 0)
                return Array.Empty<IntPtr>();
            var annots = new IntPtr[count];
            var handle = GCHandle.Alloc(annots, GCHandleType.Pinned);
            try
            {
                return RenderLibrary.pdf_get_annots(_document.DocPtr, pagePtr, handle.AddrOfPinnedObject()) == 0 ? annots : Array.Empty<IntPtr>();
            }
            finally
            {
                handle.Free();
            }
        }

        private string ReadAnnotationId(IntPtr annot)
        {
            var buffer = new byte[ANNOT_ID_SIZE];
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                // A zero return means the id was written into the buffer, which ReadError decodes
                // up to its zero byte; any other result gives a null id.
                return RenderLibrary.pdf_annot_get_id(_document.DocPtr, annot, handle.AddrOfPinnedObject(), buffer.Length) == 0
                    ? ReadError(buffer)
                    : null;
            }
            finally
            {
                handle.Free();
            }
        }

        private bool WithAnnotation(int pageNumber, string annotId, Func<IntPtr, IntPtr, bool> action)
        {
            var nativePage = GetOpenedPage(pageNumber);
            lock (_locker)
            {
                // Found by reading the id of every annotation on the page; an unknown id finds
                // nothing and returns false.
                var annot = GetAnnotationPointers(nativePage.PagePtr).FirstOrDefault(a => ReadAnnotationId(a) == annotId);
                if (annot == IntPtr.Zero || !action(nativePage.PagePtr, annot))
                    return false;
                // After a successful change the cached annotation list is read again, so
                // GetAnnotations reflects it.
                _document.Pages[_pageIndices[pageNumber]].Annotations = ReadAnnotations(nativePage.PagePtr);
                return true;
            }
        }

        private IReadOnlyList<DocumentLayer> ReadLayers()
        {
            var count = RenderLibrary.count_layers(_document.DocPtr);
            var result = new List<DocumentLayer>(Math.Max(count, 0));
            var nameBuffer = new byte[LAYER_NAME_SIZE];
            var handle = GCHandle.Alloc(nameBuffer, GCHandleType.Pinned);
            try
            {
                for (var i = 0; i < count; i++)
                {
                    // Cleared on every pass so a name written without a terminating zero can't be
                    // followed by bytes of an earlier, longer name.
                    Array.Clear(nameBuffer, 0, nameBuffer.Length);
                    if (RenderLibrary.get_layer(_document.DocPtr, i, handle.AddrOfPinnedObject(), nameBuffer.Length,
                            out var depth, out var kind, out var visible, out var locked) != 0)
                        continue;
                    // Layers the engine fails to describe are skipped, but each kept layer keeps
                    // its engine index i.
                    result.Add(new DocumentLayer(i, ReadError(nameBuffer), depth, (DocumentLayerKind)kind, visible != 0, locked != 0));
                }
            }
            finally
            {
                handle.Free();
            }

            return result;
        }

        private void RefreshPageLayers()
        {
            // Only open pages are refreshed; the last argument is 1 when the manager skips text,
            // as with open_page.
            foreach (var page in _document.Pages.Where(p => p.PagePtr != IntPtr.Zero))
                RenderLibrary.refresh_page_layers(_document.DocPtr, page.PagePtr, _loadText ? 0 : 1);
            // The counter grows on every refresh, so a caller can compare it with the value it
            // last saw to tell whether the layers changed since.
            LayersVersion++;
        }

        private T ReadTables<T>(int pageNumber, Func<IntPtr, float, float, T> read)
        {
            var nativePage = GetOpenedPage(pageNumber);
            // The size is read before the lock is taken and handed to the callback along with the
            // table result.
            var (width, height) = GetPageSize(pageNumber);
            var errorBuffer = new byte[ERROR_BUFFER_SIZE];
            var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            try
            {
                lock (_locker)
                {
                    // The order is begin, run, read, free, end: the callback runs while the result
                    // is alive and must copy what it needs, and the result is freed before the job
                    // ends. A failure at begin or run throws RenderException with the engine's
                    // text.
                    var job = RenderLibrary.begin_table_hunt(_document.DocPtr, nativePage.PagePtr, IntPtr.Zero, 0, 0,
                        errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                    if (job == IntPtr.Zero)
                        throw new RenderException(ReadError(errorBuffer));
                    try
                    {
                        var result = RenderLibrary.run_table_hunt(job, IntPtr.Zero, errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                        if (result == IntPtr.Zero)
                            throw new RenderException(ReadError(errorBuffer));
                        try
                        {
                            return read(result, width, height);
                        }
                        finally
                        {
                            RenderLibrary.free_table_result(result);
                        }
                    }
                    finally
                    {
                        RenderLibrary.end_table_hunt(job);
                    }
                }
            }
            finally
            {
                errorHandle.Free();
            }
        }

        private static int[] ReadTableChars(IntPtr result, out float[] quads)
        {
            RenderLibrary.table_result_chars(result, out var charsPtr, out var quadsPtr, out var charCount);
            // Eight floats per character quad (four corner points) and three ints per character.
            quads = CopyFloats(quadsPtr, charCount * 8);
            return CopyInts(charsPtr, charCount * 3);
        }

        /// <summary>
        /// The characters whose quad centre lies in the cell, in reading order.
        /// </summary>
        private static string CellText(int[] chars, float[] quads, FZRectangle cell)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < chars.Length / 3; i++)
            {
                // The centre is the mean of the four corners: corners (0,0), (0,10), (6,10) and
                // (6,0) give (3, 5).
                var cx = (quads[i * 8] + quads[i * 8 + 2] + quads[i * 8 + 4] + quads[i * 8 + 6]) / 4;
                var cy = (quads[i * 8 + 1] + quads[i * 8 + 3] + quads[i * 8 + 5] + quads[i * 8 + 7]) / 4;
                // A character belongs to the cell when its centre does; its code point becomes one
                // or two UTF-16 units in the text.
                if (cell.Contains(new Point2D(cx, cy)))
                    sb.Append(char.ConvertFromUtf32(chars[i * 3]));
            }

            return sb.ToString();
        }

        private Quad2D[] ReadQuads(Func<IntPtr, int, int> read)
        {
            var quads = new Quad2D[MAX_QUADS];
            var handle = GCHandle.Alloc(quads, GCHandleType.Pinned);
            try
            {
                int count;
                lock (_locker)
                    count = read(handle.AddrOfPinnedObject(), quads.Length);
                // The reported count is clamped to 0..MAX_QUADS: a negative count gives an empty
                // array and anything above 4096 is cut to 4096.
                return quads.Take(Math.Min(Math.Max(count, 0), quads.Length)).ToArray();
            }
            finally
            {
                handle.Free();
            }
        }

        private BitmapSource Render(int width, int height, Func<IntPtr, int> render)
        {
            // A size that isn't positive renders nothing and gives null.
            if (width <= 0 || height <= 0)
                return null;
            var stride = width * BYTES_PER_PIXEL;
            // For 100 by 50 pixels the stride is 400 bytes and the buffer 20000 bytes.
            var pixels = new byte[stride * height];
            var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                int code;
                lock (_locker)
                {
                    CheckDisposed();
                    // The pixel buffer stays pinned only for the render call; a non-zero code is
                    // logged and gives null.
                    code = render(handle.AddrOfPinnedObject());
                }

                if (code != 0)
                {
                    _logger.Warn($"Render failed with code {code}");
                    return null;
                }
            }
            finally
            {
                handle.Free();
            }

            // Create copies the managed pixels, and Freeze makes the bitmap usable from other
            // threads.
            var image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
            image.Freeze();
            return image;
        }

        private static float[] CopyFloats(IntPtr source, int count)
        {
            // A negative count gives an empty array; a null source gives a zeroed array of the
            // requested length.
            var result = new float[Math.Max(count, 0)];
            if (source != IntPtr.Zero && count > 0)
                Marshal.Copy(source, result, 0, count);
            return result;
        }

        private static int[] CopyInts(IntPtr source, int count)
        {
            var result = new int[Math.Max(count, 0)];
            if (source != IntPtr.Zero && count > 0)
                Marshal.Copy(source, result, 0, count);
            return result;
        }

        private static bool IsWordBoundary(string text, int index)
        {
            // Positions outside the text count as boundaries, as does any character that is
            // neither a letter nor a digit.
            return index < 0 || index >= text.Length || !char.IsLetterOrDigit(text[index]);
        }

        private static string ReadError(byte[] buffer)
        {
            // Decodes UTF-8 up to the first zero byte, or the whole buffer when there is none; it
            // also reads annotation ids and layer names.
            var length = Array.IndexOf(buffer, (byte)0);
            return Encoding.UTF8.GetString(buffer, 0, length < 0 ? buffer.Length : length);
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(TilesManager));
        }
    }
}
