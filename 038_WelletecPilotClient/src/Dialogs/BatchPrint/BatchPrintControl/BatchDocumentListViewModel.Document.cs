/*
 * Loads documents into the batch list and manages their preview, saved lists and shared settings.
 * UpdateDocumentList starts a recursive object loader and shows a progress dialog. When the loader
 * finishes, files download on a background task and the rows are rebuilt on the dispatcher; the
 * rows then either take their settings from a loaded .plst task list (FillValues) or get printing
 * rules. Save and Load write and read the list through BatchPrintTasks, and the Tasks field holds
 * a loaded list until the next load completes. A preview goes from LoadDocument through
 * ShowLoadingDoc and a file download to the DocumentInfo setter.
 */
using Welletec.Pilot.Client.BatchPrint;
using Welletec.Pilot.Client.BatchPrinting;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.Client.Xps.Print;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Printer.PrinterSettings;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.ProjectionsRepository;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    partial class BatchDocumentListViewModel
    {
        #region Open document list

        private void UpdateDocumentList(IList<Guid> docsGuids, bool clearOldFiles = true)
        {
            // An empty id list returns before any loader or progress dialog is created.
            if (!docsGuids.Any())
            {
                return;
            }

            var repo = _context.GetRepository();
            // The filter keeps only files whose names end in .xps, .pdf or .dwfx; the
            // ClearOldFiles flag travels on the loader so the completion handler knows whether to
            // replace or append rows.
            _docLoader = new ObjectsRecursiveLoader(_context.SortingService, repo, _connectionListener, _dispatcher, new ListViewTypeFilter(() => repo), "\\.xps$|\\.pdf$|\\.dwfx$"){
                ClearOldFiles = clearOldFiles
            };
            _docLoader.CalculationFinished += DocLoaderOnCalculationFinished;
            var operationName = Resources.Preparation;
            // The progress dialog is created before loading starts, so the completion handler
            // always has a view model to close.
            ShowProgress(operationName);
            _docLoader.GetDocuments(docsGuids);
        }

        private void ShowProgress(string info)
        {
            _progressViewModel = new ProgressViewModel(info + "...", Resources.BatchPrintPreparation, Resources.DocumentsProcessed);
            _progressViewModel.Canceled += ProgressViewModelOnCanceled;
            _progressViewModel.IsProgressTextVisible = false;
            // The view model exists at once, while the dialog itself is opened later on the UI
            // thread.
            _dialogService.OnUiThreadAsync(() =>
            {
                _dialogService.ShowDialog(_progressViewModel, DialogOptions.FixedSizeDialogOptions);
            });
        }

        private void ProgressViewModelOnCanceled(object sender, EventArgs e)
        {
            CloseProgress(false);
        }

        private void CloseProgress(bool result)
        {
            // Detaches the cancel handler, then closes the dialog through the explicit
            // IProgressListener interface with the given result.
            _progressViewModel.Canceled -= ProgressViewModelOnCanceled;
            ((Dialogs.IProgressListener)_progressViewModel).CloseView(result);
        }

        private void DocLoaderOnCalculationFinished(object sender, CalculationObjectsEventArgs calculationObjectsEventArgs)
        {
            var docLoader = sender as ObjectsRecursiveLoader;
            if (docLoader == null)
            {
                return;
            }
            // Unsubscribes first, so one loader starts at most one download run.
            docLoader.CalculationFinished -= DocLoaderOnCalculationFinished;
            var fileDownloader = new BatchPrintFilesDownloader(_context.GetFileLoadOperationFactory(), _dialogService);
            // Captured on the thread that raised the event, before the background task starts, so
            // the rows are built later on that dispatcher.
            var currentDispatcher = Dispatcher.CurrentDispatcher;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _progressViewModel.Total = _docLoader.Documents.Count;
                    // A failed download or an empty result ends the task early; the finally block
                    // still closes the progress dialog.
                    if (!fileDownloader.DownloadFiles(_docLoader.Documents, _progressViewModel)) return;

                    if (_docLoader.Documents.Count < 1) return;

                    // Invoke blocks the background task until the rows are built at ContextIdle
                    // priority, so the progress dialog closes only afterwards.
                    currentDispatcher.Invoke(
                            new Action(() =>
                        {
                            RefreshViewSource(fileDownloader.DownloadedFiles, docLoader.ClearOldFiles);
                            if (Tasks != null)
                            {
                                // A list loaded from a .plst file takes back its saved settings
                                // instead of getting rules.
                                FillValues(Tasks);
                            }
                            else
                            {
                                // Rules go to every row whose document was just downloaded; after
                                // an append this can include rows of the same document that were
                                // already listed.
                                var oldBatches = BatchPrintCollection.Where(b => fileDownloader.DownloadedFiles.FirstOrDefault(d => d.Object.Id.Equals(b.Doc.Object.Id)) !=null).ToList();
                                ApplyPrintingRules(oldBatches);
                            }
                        }), DispatcherPriority.ContextIdle);
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    CloseProgress(true);
                }
            });
        }

        #endregion

        /// <summary>
        /// Matches each row to a saved task by document id; rows without a task keep their
        /// settings. When several tasks share a FileGuid, every row of that document takes the
        /// first one.
        /// </summary>
        private void FillValues(BatchPrintTasks tasks)
        {
            foreach (BatchPrintDisplayParam param in BatchPrintCollection)
            {
                var task = tasks.Tasks.FirstOrDefault(t => t.FileGuid == param.Doc.Object.Id);
                if (task == null)
                {
                    continue;
                }

                param.Status = task.Status;
                // A printer name that is not installed yields null from FirstOrDefault, and that
                // null is passed on as the queue.
                param.PrintUserControlModel.SetCurrentPrintQueue(PrinterList.FirstOrDefault(p => p.FullName.Equals(task.PrinterName)), false);
                
                if (task.PrintTicket != null)
                {
                    // The saved ticket is XML text; it is turned back into a UTF-8 stream for
                    // SetPrintTicket.
                    var ticketStream = new MemoryStream(Encoding.UTF8.GetBytes(task.PrintTicket));
                    param.PrintUserControlModel.SetPrintTicket(ticketStream);
                }

                IPrintable settings = param.PrintUserControlModel.PrintSettings;
                // PrintAllPages selects AllPages; otherwise the saved Range applies as a user
                // range.
                PrintPageRange rangeType = task.PrintAllPages ? PrintPageRange.AllPages : PrintPageRange.UserPages;
                param.PrintUserControlModel.PrintPageRangeSelection = rangeType;
                settings.UserPageRange = task.Range;
                settings.NeedFitToPaper = task.FitToPage;
                settings.NeedAutoRotateAndCenter = task.RotateAndCentre;
                settings.NeedAutoSelectPaperSource = task.ChoosePaperSource;
                settings.NeedPrintAsImage = task.PrintAsImage;
                settings.SelectedQuality = task.Quality;
                settings.CopyCount = task.CopyCount;

                param.IsPrinted = task.IsPrinted;
            }
            _progressUpdater.UpdateProgress(BatchPrintCollection.Count(), BatchPrintCollection.Count(b => b.IsPrinted));
            // Clearing Tasks makes later loads apply printing rules instead of restoring this file
            // again.
            Tasks = null;
        }


        #region Document Preview
        /// <summary>
        /// Document context of the current preview; the DocumentInfo setter disposes it before
        /// replacing it, and Dispose releases the last one.
        /// </summary>
        private DocumentContext _documentContext;
        private void LoadDocument(BatchPrintDisplayParam selectedDocument)
        {

            // No preview while several rows are selected; only the first XPS- or PDF-like file is
            // shown, and a document without one gets no preview.
            if (IsSeveralDocsSelected) return;
            var pdfOrXpsFile = selectedDocument.Doc.Files.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());
            if (pdfOrXpsFile == null)
            {
                return;
            }
            ShowLoadingDoc(pdfOrXpsFile.Name);
            // The download runs through the delayed executor, which the multi-selection path
            // stops, so switching to several rows drops a pending load.
            _delayedExecutor.Schedule(() =>
            {
                var loader = _context.GetFileLoadOperationFactory().Create(pdfOrXpsFile);
                loader.Completed += (sender, e) =>
                {
                    _dialogService.OnUiThreadAsync(() =>
                    {
                        // Results are dropped when the download failed or the selection was
                        // cleared while it ran.
                        if (!loader.IsCompletedSuccessfully()) return;
                        if (SelectedDocument == null) return;
                        // Setting DocumentInfo builds the annotation and signature models and
                        // shows the document in the preview model that ShowLoadingDoc created.
                        DocumentInfo = new DocumentInfo(pdfOrXpsFile.Name, () => e.GetStream(), pdfOrXpsFile.Created, pdfOrXpsFile.Accessed, pdfOrXpsFile.Modified);
                        ShowSelectedDoc();
                    });
                };
                loader.Start();
                _printerSettingsCombiner.IntersectedDocument = null;
            });
        }

        private void ShowLoadingDoc(string name)
        {
            // An existing preview shows a blocking Loading overlay while the new one is prepared.
            if (_documentPreviewModel != null)
            {
                (_documentPreviewModel as XpsRenderViewModel)?.ShowBlockingProgress(Welletec.Pilot.XpsRender.Properties.Resources.Loading);
            }
            var pilotHostApp = new PilotHostApp(XpsRenderType.PrintDocument, _dispatcher);
            var accessChecker = new AccessChecker(_context.GetRepository(), _dispatcher, _selectedDocument.Doc.Object);
            // A new preview model is always created through the document observer, so
            // SetDocumentObserver must be called before any document is previewed.
            _documentPreviewModel = _documentObserver.DocumentChanged(name, new BaseAnnotationProxy(), pilotHostApp, accessChecker, new DefaultHandlerReciever(), new Welletec.Pilot.XpsRender.Signatures.DefaultLongProcessDialogManager(), new EmptySdkRenderCommandsExtender(), _context.GetRepository(), _context.GetExtensionsService(), _dialogService);
        }
        #endregion

        private bool CanSave()
        {
            return BatchPrintCollection != null && BatchPrintCollection.Any() && IsNotWorking;
        }

        private void Save()
        {
            string fileName = Resources.PrintList + ".plst";
            string filter = "(*.plst)|*.plst|" + Welletec.Pilot.VisualElements.Properties.Resources.AllFilesFilterString;
            string path;
            var result = _dialogService.ShowSaveFileDialog(Path.GetFileName(fileName), Path.GetDirectoryName(fileName), out path, filter, Resources.SaveDocumentsListDialogTitle);
            // Anything but an explicit true from the dialog, a cancel included, leaves the list
            // and the current file unchanged.
            if (result != true) return;
            SavePrintQueue(path);
            // The extension is added the same way SavePrintQueue adds it, so the title names the
            // file that was written.
            CurrentPrintQueueFile = path.IsFileMatchesExtensionMask(".plst") ? path : path + ".plst";

            // Reading the written file back into Tasks means the next completed load restores
            // these settings via FillValues.
            Tasks = BatchPrintTasks.Deserialize(CurrentPrintQueueFile);
        }

        public void SavePrintQueue(string filePath)
        {
            var tasks = new BatchPrintTasks();
            // Null rows are skipped; each remaining row becomes one task in list order.
            foreach (BatchPrintDisplayParam batch in BatchPrintCollection)
            {
                if (batch != null)
                {
                    tasks.AddTask(batch);
                }
            }
            // A path without the .plst extension gets it appended, e.g. list becomes list.plst.
            if (!filePath.IsFileMatchesExtensionMask(".plst"))
            {
                filePath = filePath + ".plst";
            }
            tasks.SerializeAndSaveTask(filePath);
        }

        private bool CanLoadSavedDocList()
        {
            return IsNotWorking;
        }

        private void Load()
        {
            List<string> filesPaths;
            var result = _dialogService.ShowOpenFileDialog(Resources.ChoosePrintTaskFile, "(*.plst)|*.plst", false, null, out filesPaths);
            if (result != true) return;
            CurrentPrintQueueFile = filesPaths.FirstOrDefault();
            // Tasks must be set before the reload, because the completion handler checks it to
            // restore settings; the loaded list replaces the current rows.
            Tasks = BatchPrintTasks.Deserialize(CurrentPrintQueueFile);
            UpdateDocumentList(Tasks.Tasks.Select(id => id.FileGuid).ToList());
        }

        public void AddFiles(List<Guid> ids)
        {
            // Uses the default clearOldFiles, so these ids replace the current rows; the toolbar's
            // AddFiles path appends instead.
            UpdateDocumentList(ids);
        }

        public void SetDocumentObserver(IDocumentObserver documentObserver)
        {
            _documentObserver = documentObserver;
        }

        public void ApplySettings<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            try
            {
                // EnableToChange is off while the combiner pushes the property to every selected
                // row, and finally turns it back on even if that throws.
                EnableToChange = false;
                _printerSettingsCombiner?.ApplyWithProperty(SelectedDocuments, propertyExpression, true);
            }
            finally
            {
                EnableToChange = true;
            }
           
        }

        public bool NeedThreeStateCheckBoxes
        {
            // Three-state boxes are used only for a multiple selection, where rows can hold
            // different values.
            get { return IsSeveralDocsSelected; }
        }

        public bool EnableToChange { get; set; }

        private bool _isMicromarksEnabled;
        /// <summary>
        /// Each row's printable reads this through a delegate when it needs it, so toggling it
        /// affects rows already in the list.
        /// </summary>
        public bool IsMicromarksEnabled
        {
            get { return _isMicromarksEnabled; }
            set
            {
                _isMicromarksEnabled = value;
                NotifyOfPropertyChange(() => IsMicromarksEnabled);
            }
        }
    }
}
