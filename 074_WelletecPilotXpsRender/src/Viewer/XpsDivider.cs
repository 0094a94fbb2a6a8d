/*
 * Every division step runs on a thread-pool task through Run, which raises DivideCompleted once
 * with the caller's loading callback: without error after success, and with error after a fault.
 * Both layer writers follow the same order: abandon any earlier stream for the area, create a new
 * one, fill it from the original document and register it only when it is full. Clear cancels the
 * one token source that every run shares. That source is never replaced, so later runs report
 * nothing either. A render mode with no layer to build reports completion at once, on the caller's
 * thread.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// Divides an XPS document for the viewer's render modes (DocumentViewerDataHolder): Optimized
    /// shows the TextOnly layer over the rendered tiles, so it is a copy of the original whose fixed
    /// pages keep their text (Glyphs) and lose their drawings (Path elements); Turbo shows the
    /// Empty layer, blank pages of the original's sizes; Regular shows the original itself, so there
    /// is nothing to divide. Completion is reported as PdfDivider and FolderDivider report it.
    /// </summary>
    public class XpsDivider : IXpsDivider
    {
        /// <summary>
        /// Content type that marks fixed page parts in an XPS package; only parts with exactly this
        /// type are stripped.
        /// </summary>
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";

        private readonly DocumentContext _context;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public XpsDivider(DocumentContext context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _dispatcher = dispatcher;
            // Starts true when a TextOnly layer already exists for this context; after that, only
            // a successful Optimized run sets it.
            IsDivided = context.StreamExists(DocumentUsageArea.TextOnly);
        }

        public bool IsDivided { get; private set; }

        public event EventHandler<DivisionCompletedEventArgs> DivideCompleted;

        public void DivideProcess(RenderMode renderMode, Action<Task> loadingCallback = null)
        {
            switch (renderMode)
            {
                case RenderMode.Turbo:
                    CreateEmptyXps(loadingCallback);
                    return;
                case RenderMode.Optimized:
                    Run(() =>
                    {
                        WriteTextOnlyLayer();
                        // Set inside the task, after the layer is registered, so a failed write
                        // leaves IsDivided unchanged.
                        IsDivided = true;
                    }, loadingCallback);
                    return;
                default:
                    // Regular and any other mode raise DivideCompleted synchronously, without
                    // starting a task.
                    DivideComplete(false, loadingCallback);
                    return;
            }
        }

        public void CreateEmptyXps(Action<Task> loadingCallback = null)
        {
            Run(() =>
            {
                _context.AbandonStream(DocumentUsageArea.Empty);
                var outputStream = _context.CreateStream(DocumentUsageArea.Empty);
                // Only page sizes are read from the original, so its package is opened read-only.
                using (var original = _context.GetStream(DocumentUsageArea.Original))
                using (var package = Package.Open(original, FileMode.Open, FileAccess.Read))
                using (var emptyXps = XpsWriter.GetEmptyXps(XpsWriter.GetPageSizes(package)))
                {
                    emptyXps.CopyTo(outputStream);
                    outputStream.Register();
                }
            }, loadingCallback);
        }

        public void Clear()
        {
            _cancellationTokenSource.Cancel();
        }

        private void WriteTextOnlyLayer()
        {
            _context.AbandonStream(DocumentUsageArea.TextOnly);
            var outputStream = _context.CreateStream(DocumentUsageArea.TextOnly);
            // Pages are rewritten in a copy, so the Original stream is only read.
            using (var copy = IoUtils.CreateMemoryStream(_context.GetStream(DocumentUsageArea.Original)))
            {
                using (var package = Package.Open(copy, FileMode.Open, FileAccess.ReadWrite))
                {
                    // ToList snapshots the fixed pages before any part is rewritten.
                    foreach (var pagePart in package.GetParts().Where(p => p.ContentType == FixedPageContentType).ToList())
                    {
                        XDocument page;
                        // The page is loaded fully and its read stream closed before the part is
                        // reopened with FileMode.Create, which truncates it.
                        using (var pageStream = pagePart.GetStream(FileMode.Open, FileAccess.Read))
                            page = XDocument.Load(pageStream);

                        // Matching on LocalName removes Path elements in any namespace. ToList is
                        // needed because removing nodes while Descendants is still enumerating
                        // would cut the enumeration short.
                        page.Descendants().Where(e => e.Name.LocalName == "Path").ToList().ForEach(e => e.Remove());

                        using (var pageStream = pagePart.GetStream(FileMode.Create, FileAccess.Write))
                            page.Save(pageStream);
                    }
                }

                // Disposing the package above flushes the edited parts into copy, so copy is
                // rewound only after that block ends.
                copy.Position = 0;
                copy.CopyTo(outputStream);
                outputStream.Register();
            }
        }

        private void Run(Action divide, Action<Task> loadingCallback)
        {
            var task = Task.Run(divide);
            // Runs after success. The token keeps it from running once Clear has been called, and
            // the check inside also skips faulted tasks, which the next continuation handles.
            task.ContinueWith(t =>
            {
                if (_cancellationTokenSource.Token.IsCancellationRequested || t.Status == TaskStatus.Faulted)
                {
                    return;
                }

                DivideComplete(false, loadingCallback);
            }, _cancellationTokenSource.Token);
            // Takes no token, so it tests cancellation itself. On a fault it first reports an
            // error, then passes the dispatcher a delegate that throws the inner exception wrapped
            // with the ErrorOpeningFile message.
            task.ContinueWith(t =>
            {
                if (t.Exception?.InnerException == null || _cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                DivideComplete(true, loadingCallback);
                _dispatcher.Invoke(() => throw new Exception(Resources.ErrorOpeningFile, t.Exception.InnerException));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void DivideComplete(bool hasError, Action<Task> loadingCallback)
        {
            // The loading callback travels unchanged in the event args, and is null when the
            // caller gave none.
            DivideCompleted?.Invoke(this, new DivisionCompletedEventArgs(hasError) { LoadingCallback = loadingCallback });
        }
    }
}
