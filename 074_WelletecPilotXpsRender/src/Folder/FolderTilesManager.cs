/*
 * Presents a folder of document files as one continuous page sequence. Each page-based call is
 * routed to a TilesManager opened for the part that holds that page, and the folder page number is
 * turned into a page number local to that part. Opened parts live in a most-recently-used list
 * capped at four; Resolve moves a found part to the front, opens a part that is not yet open, and
 * evicts from the back. Every call holds a Target for its whole duration, and the Target counts
 * the part's users, so an evicted manager is disposed only when its last Target goes. After
 * Dispose, Resolve returns null and calls fall back to empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Folder
{
    /// <summary>
    /// Адаптер FolderDocument к ITilesManager. Документ открывается лениво по части,
    /// запрошенной страницами.
    /// </summary>
    internal class FolderTilesManager : ITilesManager, IDisposable
    {
        /// <summary>
        /// Pairs a folder part with the manager opened for it, plus the usage state that eviction
        /// and Target disposal share.
        /// </summary>
        private sealed class OpenedPart
        {
            public OpenedPart(FolderDocumentPart part, TilesManager manager)
            {
                Part = part;
                Manager = manager;
            }

            public FolderDocumentPart Part { get; }
            public TilesManager Manager { get; }
            /// <summary>
            /// Targets of this part not yet disposed; changed under the owner's lock.
            /// </summary>
            public int Users { get; set; }
            /// <summary>
            /// Set when the part is evicted while in use; its last Target then disposes the manager.
            /// </summary>
            public bool IsDropped { get; set; }
        }

        /// <summary>
        /// Result of mapping a folder page number to one part: its manager and the page index local
        /// to that part. The part stays in use until the target is disposed.
        /// </summary>
        private sealed class Target : IDisposable
        {
            private readonly OpenedPart _opened;
            /// <summary>
            /// This is the owner's lock, so decrementing Users here cannot race with the increment
            /// in Resolve or the Users check in DropExtraDocuments.
            /// </summary>
            private readonly object _lock;

            public Target(OpenedPart opened, int page, object sync)
            {
                _opened = opened;
                _lock = sync;
                Page = page;
            }

            public TilesManager Manager => _opened.Manager;
            public int Page { get; }

            public void Dispose()
            {
                lock (_lock)
                {
                    // A part still in the list whose count reaches 0 stays open for reuse; only a
                    // part that was already evicted is disposed here.
                    if (--_opened.Users == 0 && _opened.IsDropped)
                    {
                        _opened.Manager.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Одновременно открытых частей не больше.
        /// </summary>
        private const int OPENED_DOCUMENTS_LIMIT = 4;

        private readonly FolderDocument _document;
        private readonly bool _forPrinting;
        /// <summary>
        /// Ordered from most to least recently used, so the last node is the one evicted.
        /// </summary>
        private readonly LinkedList<OpenedPart> _opened = new LinkedList<OpenedPart>();
        private readonly object _lock = new object();

        /// <summary>
        /// Kept so that parts opened later start with the current mode.
        /// </summary>
        private RenderMode _renderMode;
        private bool _isDisposed;

        public FolderTilesManager(FolderDocument document, bool forPrinting = false)
        {
            _document = document;
            _forPrinting = forPrinting;
        }

        public int PageCount => _document.PageCount;

        /// <summary>
        /// Layers are not offered for a folder, so this version never changes.
        /// </summary>
        public int LayersVersion => 0;

        public RenderMode RenderMode
        {
            get => _renderMode;
            set
            {
                // The field is written before the lock is taken. Open reads it for new parts, and
                // the loop pushes it to every part already open.
                _renderMode = value;
                lock (_lock)
                {
                    foreach (var opened in _opened)
                    {
                        opened.Manager.RenderMode = value;
                    }
                }
            }
        }

        public async System.Threading.Tasks.Task<(int, int)> LoadPage(int pageNumber, System.Threading.CancellationToken cancellationToken)
        {
            // Because of the using declaration, the target stays alive across the await, so an
            // eviction during the load cannot dispose this manager until the load ends.
            using var target = Resolve(pageNumber);
            return target == null
                ? (0, 0)
                : await target.Manager.LoadPage(target.Page, cancellationToken);
        }

        public (int, int) GetPageSize(int pageNumber)
        {
            // Sizes come from the folder document without opening any part, and out-of-range
            // numbers give (0, 0).
            if (pageNumber < 0 || pageNumber >= _document.PageCount)
            {
                return (0, 0);
            }

            var size = _document.PageSizes[pageNumber];
            // The casts truncate; for example, a width of 793.7 becomes 793.
            return ((int)size.Width, (int)size.Height);
        }

        public IReadOnlyList<(int, int)> GetPageSizes()
        {
            return _document.PageSizes.Select(size => ((int)size.Width, (int)size.Height)).ToList();
        }

        public BitmapSource GetPage(Tile page, bool isPrinting)
        {
            using var target = Resolve(page.PageNum);
            // Passes the tile on with its page number replaced by the part-local page.
            return target?.Manager.GetPage(ForPart(page, target.Page), isPrinting);
        }

        public BitmapSource GetTile(Tile tile, System.Threading.CancellationToken cancellationToken, int dpi = 96, bool isPrinting = false)
        {
            using var target = Resolve(tile.PageNum);
            return target?.Manager.GetTile(ForPart(tile, target.Page), cancellationToken, dpi, isPrinting);
        }

        public BitmapSource GetPrintTile(Tile tile, int dpi)
        {
            using var target = Resolve(tile.PageNum);
            // Unlike the other calls, printing fails loudly when no part can be resolved; the
            // message uses the 1-based page number.
            if (target == null)
            {
                throw new RenderException(string.Format(Welletec.Pilot.XpsRender.Properties.Resources.RdrFailedToRenderPage, tile.PageNum + 1));
            }

            return target.Manager.GetPrintTile(ForPart(tile, target.Page), dpi);
        }

        public HitTestResult HitTestText(int pageNumber, float x, float y)
        {
            using var target = Resolve(pageNumber);
            return target == null ? HitTestResult.None : target.Manager.HitTestText(target.Page, x, y);
        }

        public DocumentLink GetDocumentLink(int pageNumber, float x, float y)
        {
            using var target = Resolve(pageNumber);
            var link = target?.Manager.GetDocumentLink(target.Page, x, y);
            // Pages in the link are local to the part, and pageNumber minus target.Page equals the
            // part's first page. For example, folder page 12 in a part starting at 10 is local
            // page 2, so the offset is 10. When target is null, link is null too, so target.Page
            // is never read.
            return link == null ? null : link.WithPageOffset(pageNumber - target.Page);
        }

        public FZRectangle GetImageBounds(int pageNumber, float x, float y)
        {
            using var target = Resolve(pageNumber);
            return target == null ? default : target.Manager.GetImageBounds(target.Page, x, y);
        }

        public BitmapSource GetImage(int pageNumber, float x, float y, FZRectangle crop)
        {
            using var target = Resolve(pageNumber);
            return target?.Manager.GetImage(target.Page, x, y, crop);
        }

        public DataClasses.Quad2D[] GetSelectionQuads(int pageNumber, float x1, float y1, float x2, float y2)
        {
            using var target = Resolve(pageNumber);
            return target == null ? Array.Empty<Quad2D>() : target.Manager.GetSelectionQuads(target.Page, x1, y1, x2, y2);
        }

        public DataClasses.Quad2D SnapSelection(int pageNumber, float x, float y, out Point2D startPoint, out Point2D endPoint)
        {
            using var target = Resolve(pageNumber);
            if (target == null)
            {
                startPoint = default;
                endPoint = default;
                return default;
            }

            return target.Manager.SnapSelection(target.Page, x, y, out startPoint, out endPoint);
        }

        public PageTable GetTableAt(int pageNumber, float x, float y)
        {
            using var target = Resolve(pageNumber);
            return target?.Manager.GetTableAt(target.Page, x, y);
        }

        public PageGeometry GetPageGeometry(int pageNumber)
        {
            using var target = Resolve(pageNumber);
            return target?.Manager.GetPageGeometry(target.Page);
        }

        public DataClasses.Quad2D[] GetAreaQuads(int pageNumber, FZRectangle area)
        {
            using var target = Resolve(pageNumber);
            return target == null ? Array.Empty<Quad2D>() : target.Manager.GetAreaQuads(target.Page, area);
        }

        public async System.Threading.Tasks.Task<IReadOnlyList<TextSearchResult>> SearchText(int pageNumber, string text, bool matchCase, bool matchWholeWord)
        {
            using var target = Resolve(pageNumber);
            if (target == null)
            {
                return Array.Empty<TextSearchResult>();
            }

            var results = await target.Manager.SearchText(target.Page, text, matchCase, matchWholeWord);
            if (results == null)
            {
                return Array.Empty<TextSearchResult>();
            }

            // Each result is rebuilt with the folder page number in place of the part-local one.
            return results.Select(result => new TextSearchResult(result.BlockText, result.Quad, pageNumber, result.SpanOffset)).ToList();
        }

        /// <summary>
        /// A folder has no layers, so this returns an empty list; SetLayersVisibleAsync ignores its
        /// arguments and ApplyLayersAsync does nothing.
        /// </summary>
        public System.Threading.Tasks.Task<IReadOnlyList<DocumentLayer>> GetLayersAsync()
        {
            return System.Threading.Tasks.Task.FromResult<IReadOnlyList<DocumentLayer>>(Array.Empty<DocumentLayer>());
        }

        public System.Threading.Tasks.Task<IReadOnlyList<DocumentLayer>> SetLayersVisibleAsync(IReadOnlyCollection<int> indexes, bool visible)
        {
            return GetLayersAsync();
        }

        public System.Threading.Tasks.Task ApplyLayersAsync(IReadOnlyList<DocumentLayer> layers)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // After this flag is set, Resolve returns null, so no new part can be opened or
                // reused.
                _isDisposed = true;
                foreach (var opened in _opened)
                {
                    opened.Manager.Dispose();
                }

                _opened.Clear();
            }
        }

        public RecognitionResult RecognizePageText(int pageNumber, string language, string dataDirectory, System.Threading.CancellationToken cancellationToken)
        {
            using var target = Resolve(pageNumber);
            return target == null ? RecognitionResult.NothingToRecognize : target.Manager.RecognizePageText(target.Page, language, dataDirectory, cancellationToken);
        }

        public async System.Threading.Tasks.Task<STextPage> LoadSTextPage(int pageNumber)
        {
            using var target = Resolve(pageNumber);
            return target == null ? null : await target.Manager.LoadSTextPage(target.Page);
        }

        public IReadOnlyList<PdfAnnotation> GetAnnotations(int pageNumber)
        {
            using var target = Resolve(pageNumber);
            return target == null ? Array.Empty<PdfAnnotation>() : target.Manager.GetAnnotations(target.Page);
        }

        public bool SetAnnotationPosition(int pageNumber, string annotId, double x, double y)
        {
            using var target = Resolve(pageNumber);
            return target != null && target.Manager.SetAnnotationPosition(target.Page, annotId, x, y);
        }

        public bool DeleteAnnotation(int pageNumber, string annotId)
        {
            using var target = Resolve(pageNumber);
            return target != null && target.Manager.DeleteAnnotation(target.Page, annotId);
        }

        public int GetPdfPageRotationAngle(int pageNumber)
        {
            using var target = Resolve(pageNumber);
            return target?.Manager.GetPdfPageRotationAngle(target.Page) ?? 0;
        }

        public void CopyArea(int pageNumber, FZRectangle area)
        {
            using var target = Resolve(pageNumber);
            target?.Manager.CopyArea(target.Page, area);
        }

        public void CopySelection(int pageNumber, float x1, float y1, float x2, float y2)
        {
            using var target = Resolve(pageNumber);
            target?.Manager.CopySelection(target.Page, x1, y1, x2, y2);
        }

        public Outline GetOutline()
        {
            return new Outline(BuildOutline());
        }

        /// <summary>
        /// Copies every tile field except PageNum, which is replaced with the part-local page.
        /// </summary>
        private static Tile ForPart(Tile tile, int pageNumber)
        {
            return new Tile
            {
                PageNum = pageNumber,
                Top = tile.Top,
                Left = tile.Left,
                Width = tile.Width,
                Height = tile.Height,
                Scale = tile.Scale,
                Image = tile.Image
            };
        }

        /// <summary>
        /// Maps a folder page to its part and returns a Target holding that part's manager, or null
        /// for an unknown page, a failed open, or a disposed instance. For example, folder page 12
        /// in a part starting at 10 yields local page 2.
        /// </summary>
        private Target Resolve(int pageNumber)
        {
            var part = _document.FindPart(pageNumber);
            if (part == null)
            {
                return null;
            }

            // The list, the user counts and the opening of new parts are all serialized here, so a
            // file is opened while other calls wait on this lock.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return null;
                }

                var node = FindOpened(part);
                if (node == null)
                {
                    var manager = Open(part);
                    if (manager == null)
                    {
                        return null;
                    }

                    // The new part is added first and eviction runs only afterwards, so the part
                    // just opened is never the one evicted.
                    node = _opened.AddFirst(new OpenedPart(part, manager));
                    DropExtraDocuments();
                }
                else
                {
                    // Moving a reused part to the front keeps the list in most-recently-used
                    // order.
                    _opened.Remove(node);
                    _opened.AddFirst(node);
                }

                // The count rises before the Target leaves the lock, so an eviction from another
                // call sees the part as in use.
                node.Value.Users++;
                return new Target(node.Value, pageNumber - part.FirstPage, _lock);
            }
        }

        private LinkedListNode<OpenedPart> FindOpened(FolderDocumentPart part)
        {
            // Parts are matched by reference, not by path.
            for (var node = _opened.First; node != null; node = node.Next)
            {
                if (ReferenceEquals(node.Value.Part, part))
                {
                    return node;
                }
            }

            return null;
        }

        private TilesManager Open(FolderDocumentPart part)
        {
            try
            {
                // The file stream is closed when this block ends, right after construction and the
                // optional print-color step.
                using (var stream = System.IO.File.OpenRead(part.FilePath))
                {
                    // Any exception from opening or constructing becomes null, so callers get
                    // their empty or default result for pages of that part.
                    var manager = new TilesManager(stream, part.Kind, null, !_forPrinting, true, null) { RenderMode = _renderMode };
                    if (_forPrinting)
                    {
                        manager.PreparePrintColors();
                    }

                    return manager;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void DropExtraDocuments()
        {
            // For example, with five entries the least recently used one is removed. If no Target
            // holds it, it is disposed at once; otherwise it is marked dropped and its last Target
            // disposes it.
            while (_opened.Count > OPENED_DOCUMENTS_LIMIT)
            {
                // Disposed after it is removed from the list, so Resolve never returns a disposed
                // manager; a part still in use is disposed by its last Target instead.
                var node = _opened.Last;
                _opened.RemoveLast();
                node.Value.IsDropped = true;
                if (node.Value.Users == 0)
                {
                    node.Value.Manager.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one top-level item per part, titled with its file name and pointing to the part's
        /// first folder page, with the part's own outline shifted under it.
        /// </summary>
        IReadOnlyList<OutlineItem> BuildOutline()
        {
            return _document.Parts
                .Select(part => new OutlineItem(System.IO.Path.GetFileName(part.FilePath), part.FirstPage, Shift(part.Outline, part.FirstPage)))
                .ToList();
        }

        private static IReadOnlyList<OutlineItem> Shift(IReadOnlyList<OutlineItem> items, int offset)
        {
            // Moves pages to folder numbering at every depth; for example, page 3 in a part
            // starting at 10 becomes 13. Negative pages are kept unchanged.
            return items.Select(item => new OutlineItem(item.Title, item.Page < 0 ? item.Page : item.Page + offset, Shift(item.Children, offset))).ToList();
        }
    }
}
