/*
 * Downloads every file of each batch-print document and, when a loaded file name passes
 * IsXpsOrPdfAlike, records a DocumentSource with paper sizes read from that file. DownloadFiles
 * calls DownloadFilesForObject per document; that method runs one load operation per file, then a
 * second load on the main file. A failed load shows a task dialog whose result sets abort and skip
 * flags that persist across documents and are checked after each file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Dialogs;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.XpsRender.Tools;
using IProgressListener = Welletec.Pilot.Client.Dialogs.IProgressListener;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
// ReSharper disable AccessToModifiedClosure

namespace Welletec.Pilot.Client.BatchPrinting
{
    public class BatchPrintFilesDownloader
    {
        private readonly IFileLoadOperationFactory _factory;
        private readonly IDialogService _dialogService;
        private readonly IValidationCompleteTokenSource _completeToken;

        /// <summary>
        /// _needSkip drops the current document; _needSkipAll records DoItForAll, suppressing later
        /// dialogs and keeping _needSkip from being reset.
        /// </summary>
        private bool _needAbort;
        private bool _needSkip;
        private bool _needSkipAll;

        /// <summary>
        /// Gets one entry per document whose files loaded and whose main file was read; skipped
        /// documents and those without such a file are absent.
        /// </summary>
        public List<IDocumentSource> DownloadedFiles { get; private set; }

        public BatchPrintFilesDownloader(IFileLoadOperationFactory factory, IDialogService dialogService)
        {
            _factory = factory;
            _dialogService = dialogService;

            _completeToken = new ValidationCompleteToken();
            // Each dialog result overwrites all three flags.
            _completeToken.ValidationCompleted += (s, a) =>
            {
                _needAbort = a.Result.Action == TaskValidationAction.AbortTask;
                _needSkip = a.Result.Action == TaskValidationAction.SkipItem;
                _needSkipAll = a.Result.DoItForAll;
            };

            DownloadedFiles = new List<IDocumentSource>();
        }

        /// <summary>
        /// Returns false once a document leaves _needAbort set, otherwise true; an empty list
        /// returns true.
        /// </summary>
        public bool DownloadFiles(List<IObject> documents, IProgressListener progressListener)
        {
            foreach (var obj in documents)
            {
                DownloadFilesForObject(obj);
                // Progress is counted before the abort check, so the aborted document is counted
                // too.
                progressListener.IncrementProgress();

                if (_needAbort)
                    return false;
            }

            return true;
        }

        private void DownloadFilesForObject(IObject obj)
        {
            // Only successful loads go in; a failed file that was neither skipped nor aborted is
            // left out and the loop moves on.
            var downloadedFiles = new List<INFile>();

            foreach (var f in obj.ActualFileSnapshot.Files)
            {
                var downloadedFile = f;
                var loadFailed = false;
                var fileLoadOperation = _factory.Create(f);

                // Writes loadFailed for this iteration and shows the dialog for a failure unless
                // skip-all was already chosen.
                void Handler(object sender, FileLoadOperationCompletedEventArgs args)
                {
                    if (((IFileLoadOperation) sender).IsCompletedSuccessfully())
                    {
                        downloadedFiles.Add(downloadedFile);
                    }
                    else
                    {
                        loadFailed = true;
                        if (!_needSkipAll)
                            ShowDialog(obj, downloadedFile);
                    }
                }

                // Detached after Processing so the handler, bound to this iteration's locals, is
                // not kept on the operation.
                fileLoadOperation.Completed += Handler;
                fileLoadOperation.Processing();
                fileLoadOperation.Completed -= Handler;

                // Skip is reset unless it was given for all, so otherwise it applies to this document
                // only. Abort is left set so DownloadFiles stops.
                if (_needAbort || (_needSkip && loadFailed))
                {
                    if (!_needSkipAll)
                        _needSkip = false;
                    return;
                }
            }

            // With no such file the document gets no DocumentSource even though its files loaded.
            var printedMainFile = downloadedFiles.FirstOrDefault(p => p.Name.IsXpsOrPdfAlike());
            if (printedMainFile == null)
                return;

            var xpsFileOperation = _factory.Create(printedMainFile);

            void XpsHandler(object sender, FileLoadOperationCompletedEventArgs args)
            {
                // A failed second load likewise adds nothing for this document.
                if (!xpsFileOperation.IsCompletedSuccessfully())
                    return;

                using (var stream = args.GetStream())
                {
                    // Files is the same list built above, so it also holds loaded files that are
                    // not the main file.
                    DocumentSource doc = new DocumentSource()
                    {
                        Object = obj,
                        Files = downloadedFiles,
                        PaperSizes = PaperSizeHelper.GetPaperSizes(stream)
                    };
                    DownloadedFiles.Add(doc);
                }
            }

            xpsFileOperation.Completed += XpsHandler;
            xpsFileOperation.Processing();
            xpsFileOperation.Completed -= XpsHandler;
        }

        private void ShowDialog(IObject obj, INFile file)
        {
            var titleInfo = new TaskDialogTitlesInfo()
            {
                Title = Resources.BatchPrintPreparation,
                SubTitle = Resources.BatchPrintLoadError + obj.Title + @"/'",
                SkipTitle = Resources.BatchPrintSkipElement
            };
            var model = new TaskDialogViewModel(file.Name, _completeToken, titleInfo);

            _dialogService.ShowDialogOnUiThread(model, DialogOptions.FixedSizeDialogOptions);
        }

    }
}
