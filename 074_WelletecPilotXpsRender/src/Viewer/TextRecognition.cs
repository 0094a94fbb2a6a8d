/*
 * Runs text recognition over document pages on a background task, one page at a time through the
 * tile manager, with a cancellable progress entry on the view model. Only one run is active at a
 * time. The stored token source of the current run marks the recognizer as busy, and StateChanged
 * fires when a run starts, is cancelled or finishes. Cleanup and results are posted back through
 * the dispatcher, and a failure shows a note naming the language data directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class TextRecognition : IPageTextRecognizer
    {
        private const string LANGUAGE = "rus+eng";

        private readonly XpsRenderViewModel _viewModel;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Token source of the running recognition, or null when idle; IsRecognizing reports its
        /// presence.
        /// </summary>
        private CancellationTokenSource _recognition;

        public TextRecognition(XpsRenderViewModel viewModel, IContextThreadDispatcher dispatcher)
        {
            _viewModel = viewModel;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// The directory with the recognition language data.
        /// </summary>
        public static string DataDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata");

        /// <summary>
        /// Whether the recognition language data is there.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                // Available only when the directory exists and holds at least one .traineddata
                // file; any exception while checking counts as unavailable.
                try
                {
                    return Directory.Exists(DataDirectory) && Directory.EnumerateFiles(DataDirectory, "*.traineddata").Any();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public event EventHandler StateChanged;

        public bool IsRecognizing => _recognition != null;

        public bool CanRecognize => _viewModel.TileManager != null && !IsRecognizing;

        /// <summary>
        /// Recognizes the text of one page of the document and reports the result to <paramref name="done"/>.
        /// </summary>
        public void RecognizePage(int pageIndex, Action<RecognitionResult> done)
        {
            Recognize(new[] { pageIndex }, done);
        }

        /// <summary>
        /// Recognizes the text of the whole document, starting with the visible page.
        /// </summary>
        public void RecognizeDocument()
        {
            // Example: with 5 pages and page 3 shown, the visible index is 2 and the order is
            // 2,3,4,0,1. The view page number is treated as one-based and clamped, so a number
            // past the end starts at the last page. With no pages the list is empty and Recognize
            // does nothing.
            var pageCount = _viewModel.TileManager?.PageCount ?? 0;
            var current = _viewModel.DocumentViewer?.ViewPageNumber ?? 1;
            var visible = Math.Max(0, Math.Min(pageCount - 1, current - 1));
            var pages = Enumerable.Range(visible, pageCount - visible)
                .Concat(Enumerable.Range(0, visible))
                .ToList();
            Recognize(pages);
        }

        public void Cancel()
        {
            if (_recognition == null)
            {
                return;
            }

            // State is reset at once so a new run can start. The cancelled run's Finish then sees
            // a different token source and leaves the new state alone.
            _recognition.Cancel();
            _recognition = null;
            _viewModel.BackgroundProgress = null;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Recognize(IReadOnlyList<int> pages, Action<RecognitionResult> done = null)
        {
            var tilesManager = _viewModel.TileManager;
            // Requests are silently ignored when there is no tile manager or no page, or while
            // another run is active.
            if (tilesManager == null || pages.Count == 0 || IsRecognizing)
            {
                return;
            }

            var dataDirectory = DataDirectory;
            var cancellation = new CancellationTokenSource();
            // The progress entry's action cancels this run. A maximum is set only for multi-page
            // runs.
            var progress = new BackgroundProgress(cancellation.Cancel) { Text = Resources.RecognizeTextProgress };
            if (pages.Count > 1)
            {
                progress.Maximum = pages.Count;
            }

            // State is published before the task starts, so IsRecognizing is already true when
            // StateChanged fires.
            _recognition = cancellation;
            _viewModel.BackgroundProgress = progress;
            StateChanged?.Invoke(this, EventArgs.Empty);
            System.Threading.Tasks.Task.Run(() =>
            {
                var isFailed = false;
                var isAnyRecognized = false;
                try
                {
                    // The loop stops after the first Failed page; cancellation is checked before
                    // each page and the token is also passed into recognition.
                    for (var i = 0; i < pages.Count && !isFailed; i++)
                    {
                        cancellation.Token.ThrowIfCancellationRequested();
                        if (pages.Count > 1)
                        {
                            ShowProgress(progress, i, pages.Count);
                        }

                        var pageResult = tilesManager.RecognizePageText(pages[i], LANGUAGE, dataDirectory, cancellation.Token);
                        isFailed = pageResult == RecognitionResult.Failed;
                        // A single Recognized page makes the whole run Recognized.
                        isAnyRecognized |= pageResult == RecognitionResult.Recognized;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Recognition was cancelled.
                }
                catch (Exception)
                {
                    // Any exception other than cancellation counts as a failure of the run.
                    isFailed = true;
                }

                // Finish is posted through the dispatcher on every path, cancellation included, so
                // state and events are updated there.
                _dispatcher.BeginInvoke(() => Finish(cancellation, progress, isFailed, isAnyRecognized, done));
            });
        }

        private void Finish(CancellationTokenSource cancellation, BackgroundProgress progress, bool isFailed,
            bool isAnyRecognized, Action<RecognitionResult> done)
        {
            // State is cleared only if it still belongs to this run; after Cancel and a new start,
            // the newer run's token source and progress stay.
            if (ReferenceEquals(_recognition, cancellation))
            {
                _recognition = null;
            }

            if (ReferenceEquals(_viewModel.BackgroundProgress, progress))
            {
                _viewModel.BackgroundProgress = null;
            }

            StateChanged?.Invoke(this, EventArgs.Empty);
            // Cancelled runs end here, with no note and no callback.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            if (isFailed)
            {
                ShowNote(string.Format(Resources.RecognizeTextFailed, DataDirectory));
            }

            if (done != null)
            {
                // Failed takes precedence over Recognized, which takes precedence over
                // NothingToRecognize.
                done(
                    isFailed ? RecognitionResult.Failed :
                    isAnyRecognized ? RecognitionResult.Recognized : RecognitionResult.NothingToRecognize);
            }
        }

        private void ShowProgress(BackgroundProgress progress, int done, int total)
        {
            _dispatcher.BeginInvoke(() =>
            {
                progress.Value = done;
                // Value is the zero-based count of finished pages, while the text shows a
                // one-based position: i=0 of 5 shows 1 of 5.
                progress.Text = string.Format(Resources.RecognizeDocumentProgress, done + 1, total);
            });
        }

        /// <summary>
        /// A short note above the page that is hidden by its own action.
        /// </summary>
        private void ShowNote(string text)
        {
            // Declared first so the hide action can capture the note it belongs to.
            BackgroundProgress note = null;
            note = BackgroundProgress.Note(text, () => HideNote(note));
            _viewModel.BackgroundProgress = note;
        }

        private void HideNote(BackgroundProgress note)
        {
            // The note is removed only if nothing has replaced it, such as a new run's progress.
            if (ReferenceEquals(_viewModel.BackgroundProgress, note))
            {
                _viewModel.BackgroundProgress = null;
            }
        }
    }
}
