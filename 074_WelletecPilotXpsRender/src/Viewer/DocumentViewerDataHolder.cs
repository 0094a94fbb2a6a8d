/*
 * Loads an XPS document from a DocumentContext into a FixedDocumentSequence for viewing, in one of
 * three render modes, and keeps track of the package and the per-page mouse handlers that go with
 * it. Process, ProcessTurbo and OptimizeProcess each set the same render mode on this holder and
 * on the tiles manager, then run PrepareDocumentSequence. That method fetches a stream for a usage
 * area, patches fonts in Regular mode, filters pages, opens a package, test-loads it and builds
 * the sequence on the given scheduler. When a page finishes loading, the paginator handler stamps
 * its page number on the FixedPage and hooks a mouse-move handler once per page number, and that
 * handler picks the cursor. Replacing the sequence or disposing the holder releases the previous
 * package through the old sequence's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.XpsRender.Adorners;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using Standard;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class DocumentViewerDataHolder : IDisposable
    {
        /// <summary>
        /// Null when the parameterless constructor is used; the three processing entry points then
        /// return without doing anything.
        /// </summary>
        private readonly DocumentContext _context;
        /// <summary>
        /// One-based page numbers to keep, passed to XpsPagesRemover and exposed as FilteredPages;
        /// may be null.
        /// </summary>
        private readonly int[] _filteredPages;
        /// <summary>
        /// Page numbers whose FixedPage already has the mouse-move handler, so repeated
        /// GetPageCompleted events for the same page do not stack handlers; cleared whenever a new
        /// sequence is swapped in.
        /// </summary>
        private readonly HashSet<int> _setOfSubscribedPages;

        /// <summary>
        /// Package behind the current sequence, held until ReleasePackage disposes it.
        /// </summary>
        private PackageReference _packageReference;
        private FixedDocumentSequence _fixedDocumentSequence;
        /// <summary>
        /// Set on the first completed page and never reset, so OnLoaded fires at most once per
        /// holder.
        /// </summary>
        private bool _isLoaded;
        private RenderMode _renderMode;
        private const string IMAGE_CURSOR = @"Welletec.Pilot.XpsRender.Resources.imageFrame.cur";

        /// <summary>
        /// Raised on the first successfully completed page, with the GetPageCompletedEventArgs as
        /// its argument.
        /// </summary>
        public event EventHandler OnLoaded;

        internal DocumentViewerDataHolder()
        {
            _setOfSubscribedPages = new HashSet<int>();
        }

        internal DocumentViewerDataHolder(DocumentContext context, int[] filteredPages, DocumentUsageArea usageArea)
            : this()
        {
            _context = context;
            _filteredPages = filteredPages;
            // Converts one-based page numbers to zero-based indexes for the tiles manager, e.g.
            // pages {1, 3} become {0, 2}; stays null when no filter was given.
            var filteredIndexes = _filteredPages?.Select(i => i - 1).ToArray();
            TilesManager = _context.Strategy.CreateTilesManager(_context, usageArea, filteredIndexes);
        }

        internal ITilesManager TilesManager { get; private set; }
        internal FixedDocumentSequence TextOnlyFixedDocumentSequence
        {
            get { return _fixedDocumentSequence; }
        }

        public int[] FilteredPages => _filteredPages;

        internal void Process(CancellationTokenSource cancellationTokenSource, TaskScheduler scheduler)
        {
            if (_context == null)
            {
                return;
            }
            // Regular mode reads the Original usage area and is the only mode in which
            // PrepareDocumentSequence patches fonts.
            _renderMode = TilesManager.RenderMode = RenderMode.Regular;
            PrepareDocumentSequence(_context, DocumentUsageArea.Original, cancellationTokenSource, scheduler);
        }

        internal void ProcessTurbo(CancellationTokenSource cancellationTokenSource, TaskScheduler scheduler)
        {
            if (_context == null)
            {
                return;
            }
            // Turbo mode loads the Empty usage area; fixedPage_MouseMove then takes cursor
            // decisions from TilesManager hit tests instead of the page's visuals.
            _renderMode = TilesManager.RenderMode = RenderMode.Turbo;
            PrepareDocumentSequence(_context, DocumentUsageArea.Empty, cancellationTokenSource, scheduler);
        }

        internal void OptimizeProcess(CancellationTokenSource cancellationTokenSource, TaskScheduler scheduler)
        {
            // Unlike the other two entry points, this one also returns early on a cancelled token
            // before it changes the render mode.
            if (_context == null || cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            _renderMode = TilesManager.RenderMode = RenderMode.Optimized;
            PrepareDocumentSequence(_context, DocumentUsageArea.TextOnly, cancellationTokenSource, scheduler);
        }

        /// <summary>
        /// Builds a new sequence for the usage area and swaps it in; returns quietly on
        /// cancellation or when page filtering yields null, and throws TiffGroup4Exception or
        /// RenderException when the content can't be used.
        /// </summary>
        private void PrepareDocumentSequence(
            DocumentContext context,
            DocumentUsageArea usageArea,
            CancellationTokenSource cancellationTokenSource,
            TaskScheduler scheduler)
        {
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            var stream = context.GetStream(usageArea);

            if (_renderMode == RenderMode.Regular)
            {
                stream = XpsPatcher.PatchXpsFonts(stream, cancellationTokenSource.Token);
            }

            var filtered = XpsPagesRemover.FilterPages(stream, _filteredPages);

            if (filtered == null)
            {
                return;
            }

            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            var stream1 = Package.Open(filtered);
            // A fresh GUID per load gives each in-memory package its own URI for PackageReference
            // and XpsDocument, distinct from earlier loads.
            var packageAbsoluteUri = new Uri("memorystream://" + Guid.NewGuid());
            
            // Captured before the swap so the replaced sequence's package can later be released on
            // that sequence's dispatcher.
            var oldDispatcher = _fixedDocumentSequence?.Dispatcher;
            var packageReference = new PackageReference(stream1, packageAbsoluteUri);

            // Create an XpsDocument object.
            var textOnlyXpsDoc = new XpsDocument(stream1, CompressionOption.NotCompressed, packageAbsoluteUri.AbsoluteUri);
            // Only image-based originals are checked; a first-page TIFF whose compression value is
            // 4 is rejected before any loading.
            if (usageArea == DocumentUsageArea.Original && XpsImageUtils.IsImageXps(filtered))
            {
                if (IsT6CompressionTiff(textOnlyXpsDoc))
                {
                    throw new TiffGroup4Exception(Resources.SpecificTiffCompressionError);
                }
            }
            var broken = false;
            if (usageArea == DocumentUsageArea.Original)
            {
                // Test-loads the sequence on a separate STA thread; an exception there only sets
                // broken, so a document that fails to parse is reported below as a
                // RenderException. The thread shuts down its own dispatcher before ending, and
                // Wait honours the cancellation token.
                Task.Run(
                    () =>
                    {
                        Thread thread = new Thread(() =>
                        {
                            try
                            {
                                var doc = textOnlyXpsDoc.GetFixedDocumentSequence();
                                Dispatcher.CurrentDispatcher.InvokeShutdown();
                            }
                            catch (Exception)
                            {
                                broken = true;
                            }
                        });

                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start();
                        thread.Join();
                    }).Wait(cancellationTokenSource.Token);
            }

            if (broken)
            {
                // Both are closed here because nothing has yet been handed to _packageReference
                // for later release.
                stream1.Close();
                textOnlyXpsDoc.Close();
                throw new RenderException(Welletec.Pilot.VisualElements.Properties.Resources.RenderingError);
            }

            // Get object that provides pagination capabilities.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            
            // The load that is kept runs as a task on the caller's scheduler, so the sequence is
            // created on whatever thread that scheduler uses.
            var task = Task.Factory.StartNew(
                () => { _fixedDocumentSequence = textOnlyXpsDoc.GetFixedDocumentSequence(); },
                cancellationTokenSource.Token,
                TaskCreationOptions.None,
                scheduler);

            // Runs only when the load faults, rethrowing its inner exception on the same
            // scheduler.
            task.ContinueWith(
                error =>
                {
                    if (error.Exception?.InnerException != null)
                    {
                        throw error.Exception.InnerException;
                    }
                },
                cancellationTokenSource.Token,
                TaskContinuationOptions.OnlyOnFaulted,
                scheduler);

            // Wait rethrows a faulted load and throws OperationCanceledException on cancellation;
            // the null check then catches a field that is still empty.
            task.Wait(cancellationTokenSource.Token);
            if (_fixedDocumentSequence == null)
            {
                throw new RenderException(Welletec.Pilot.VisualElements.Properties.Resources.RenderingError);
            }
            // The old package is released only after the new sequence exists, so a failed load
            // leaves _packageReference unchanged.
            ReleasePackage(oldDispatcher);
            _packageReference = packageReference;
            // Recorded page numbers belong to the previous sequence, so handlers must be hooked
            // again on the new one's pages.
            _setOfSubscribedPages.Clear();
            _fixedDocumentSequence.DocumentPaginator.GetPageCompleted +=
                DocumentPaginator_GetPageCompleted;
        }

        /// <summary>
        /// Looks only at the first image on the first page of the first document, and only when its
        /// URI contains ".tif" in any letter case.
        /// </summary>
        private bool IsT6CompressionTiff(XpsDocument doc)
        {
            var fixedDocument = doc.FixedDocumentSequenceReader.FixedDocuments[0];
            if (!fixedDocument.FixedPages[0].Images.Any())
            {
                return false;
            }
            var image = fixedDocument.FixedPages[0].Images.ToList()[0];
            if (!image.Uri.ToString().ToLower().Contains(".tif"))
            {
                return false;
            }

            using (var stream = image.GetStream())
            {
                using (var img = Image.FromStream(stream))
                {
                    if (GetCompressionType(img) == 4)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the compression value as a 16-bit integer from the start of the property's bytes.
        /// </summary>
        private static int GetCompressionType(Image image)
        {
            // Tag 0x103 is the TIFF Compression tag. If the tag is absent, the TIFF default of
            // no compression (1) applies.
            var index = Array.IndexOf(image.PropertyIdList, 0x103);
            if (index < 0)
            {
                return 1;
            }
            return BitConverter.ToInt16(image.PropertyItems[index].Value, 0);
        }
        private void DocumentPaginator_GetPageCompleted(object sender, GetPageCompletedEventArgs e)
        {
            // Skips cancelled results and results from any paginator other than the current
            // sequence's, such as one replaced or cleared by Dispose.
            if (e.Cancelled || _fixedDocumentSequence == null || !_fixedDocumentSequence.DocumentPaginator.Equals(sender))
            {
                return;
            }
            if (e.Error != null)
            {
                throw new Exception("Failed to open page managed", e.Error);
            }

            if (!_isLoaded && OnLoaded != null)
            {
                _isLoaded = true;
                OnLoaded.Invoke(this, e);
            }

            var fixedPage = e.DocumentPage.Visual as FixedPage;
            if (fixedPage == null)
            {
                return;
            }

            // Stores the paginator's page number on the page so fixedPage_MouseMove can pass it to
            // TilesManager.HitTestText.
            PageNumberHolder.SetPageNumber(fixedPage, e.PageNumber);

            // Metod will be called any time when a page become visible uncountable times.
            // We do not need a bunch of event's subscriptions.
            if (_setOfSubscribedPages.Add(e.PageNumber))
            {
                fixedPage.MouseMove += fixedPage_MouseMove;
            }
        }
        private void fixedPage_MouseMove(object sender, MouseEventArgs e)
        {
            var fixedPage = sender as FixedPage;
            if (fixedPage == null)
            {
                return;
            }

            // In Turbo mode the pointer position is converted with DpiHelper.DpiToSText and
            // hit-tested against the tiles; image frames take priority over links, and links over
            // text.
            if (_renderMode == RenderMode.Turbo)
            {
                var pageNumber = PageNumberHolder.GetPageNumber(fixedPage);
                var pos = e.GetPosition(fixedPage);
                var x = DpiHelper.DpiToSText((float) pos.X);
                var y = DpiHelper.DpiToSText((float) pos.Y);
                var hitTestTextResult = TilesManager.HitTestText(pageNumber, x, y);
                if (hitTestTextResult.StartsImageFrame())
                {
                    fixedPage.Cursor = PageCursor.LoadCursor(IMAGE_CURSOR);
                }
                else if ((hitTestTextResult & HitTestResult.Link) != 0)
                {
                    fixedPage.Cursor = Cursors.Hand;
                }
                else if ((hitTestTextResult & HitTestResult.Text) != 0)
                {
                    fixedPage.Cursor = Cursors.IBeam;
                }
                else
                {
                    fixedPage.Cursor = Cursors.Arrow;
                }
                return;
            }

            // Outside Turbo mode the cursor depends only on whether the event source is a Glyphs
            // element.
            var isGlyphs = e.Source is Glyphs;
            fixedPage.Cursor = isGlyphs ? Cursors.IBeam : Cursors.Arrow;
        }

        /// <summary>
        /// Cancels pending page requests and unhooks the paginator before dropping the sequence,
        /// then disposes the tiles manager; finally releases the package on the old sequence's
        /// dispatcher even when those steps throw, and any failure is rethrown wrapped.
        /// </summary>
        public void Dispose()
        {
            var dispatcher = _fixedDocumentSequence?.Dispatcher;
            try
            {
                if (_fixedDocumentSequence != null)
                {
                    _fixedDocumentSequence.DocumentPaginator.CancelAsync(this);
                    _fixedDocumentSequence.DocumentPaginator.GetPageCompleted -= DocumentPaginator_GetPageCompleted;
                    _setOfSubscribedPages.Clear();
                    _fixedDocumentSequence = null;
                }

                if (TilesManager != null)
                {
                    TilesManager.Dispose();
                    TilesManager = null;
                }
            }
            catch (Exception exc)
            {
                if (_setOfSubscribedPages != null)
                {
                    _setOfSubscribedPages.Clear();
                }
                throw new Exception("Exception on DocumentViewerEx.Dispose()", exc);
            }
            finally
            {
                ReleasePackage(dispatcher);
            }
        }

        private void ReleasePackage(Dispatcher pagesDispatcher)
        {
            // Clearing the field first makes a second call find null and return.
            var ref0 = _packageReference;
            _packageReference = null;
            if (ref0 == null)
            {
                return;
            }
            
            // Release the package on the UI thread, as soon as readers finish their tasks.
            if (pagesDispatcher == null || pagesDispatcher.HasShutdownStarted)
            {
                // With no live dispatcher there is nothing to wait for, so the package is disposed
                // at once.
                ref0.Dispose();
                return;
            }
            // ApplicationIdle priority queues the disposal behind other pending work on that
            // dispatcher.
            pagesDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)ref0.Dispose);
        }
        
        /// <summary>
        /// Wraps already-built pages in one FixedDocument inside a new sequence with no package
        /// behind it, and hooks the same page handler so previewed pages also get page numbers and
        /// mouse-move handlers.
        /// </summary>
        public void SetPreview(List<FixedPage> visuals)
        {
            var doc = new FixedDocument();
            foreach (var visual in visuals)
            {
                doc.Pages.Add(new PageContent() { Child = visual });
            }
            _fixedDocumentSequence = new FixedDocumentSequence();
            var documentReference = new DocumentReference();
            documentReference.SetDocument(doc);
            _fixedDocumentSequence.References.Add(documentReference);
            _fixedDocumentSequence.DocumentPaginator.GetPageCompleted +=
                DocumentPaginator_GetPageCompleted;
        }
    }
}
