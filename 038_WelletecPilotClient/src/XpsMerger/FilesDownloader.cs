/*
 * Fetches documents for the XPS/PDF merge list. For each object it saves the first XPS- or
 * PDF-like file into the temp folder, adds the saved file to the preview list on the UI thread and
 * advances progress, while container objects become groups in the list. When a file cannot be
 * saved, a skip-or-abort dialog appears, and its answer, delivered through the validation token,
 * decides whether later failures are asked about and whether the loop stops. The progress window
 * is closed and closeAction is called however the run ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Client.AutoImport;
using Welletec.Pilot.Client.Dialogs.TaskDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
using Welletec.Pilot.Common;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.XpsRender.Merger;
using FileInfo = Welletec.Pilot.XpsRender.Merger.FileInfo;
using XpsMergeProgressHandler = Welletec.Pilot.XpsRender.Merger.IProgressHandler;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;

namespace Welletec.Pilot.Client.XpsMerger
{
    internal class FilesDownloader
    {
        /// <summary>
        /// Objects of this type never become groups, even when they have children.
        /// </summary>
        private const string ShortcutTypeName = "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8";

        private readonly FilesListPreviewModel _filesListPreviewModel;
        private readonly IFileSaveProvider _fileSaveProvider;
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;
        private readonly XpsMergeProgressHandler _progressHandler;
        /// <summary>
        /// Shared by every dialog this instance shows; its completion handler is the only place
        /// where the two flags below are set.
        /// </summary>
        private readonly IValidationCompleteTokenSource _completeToken;

        private bool _needAbort;
        private bool _needSkipAll;

        internal FilesDownloader(FilesListPreviewModel filesListPreviewModel, IFileSaveProvider fileSaveProvider, IDialogService dialogService, IExceptionListener exceptionListener, XpsMergeProgressHandler progressHandler)
        {
            _filesListPreviewModel = filesListPreviewModel;            
            _fileSaveProvider = fileSaveProvider;
            _dialogService = dialogService;
            _exceptionListener = exceptionListener;
            _progressHandler = progressHandler;
            _completeToken = new ValidationCompleteToken();
            _completeToken.ValidationCompleted += (s, a) =>
            {
                _needAbort = a.Result.Action == TaskValidationAction.AbortTask;
                _needSkipAll = a.Result.DoItForAll;
            };    
        }
         
        internal async Task DownloadDocumentsAsync(List<IObject> documents, CancellationToken token, Action closeAction)
        {
            try
            {
                // Progress is sized to the object count and advances only when a file is added
                // below.
                _progressHandler.ResetProgress(documents.Count);

                var tempDir = SpecialDirectoryProvider.GetTempPath();

                foreach (var doc in documents)
                {
                    // Cancellation is checked once per document, before its files are fetched, and
                    // ends the loop quietly; the finally block still runs.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    var docCacheObj = new DocumentObject(doc, true);

                    // Only the first XPS- or PDF-like file of a document is taken, and any other
                    // files are ignored.
                    var file = docCacheObj.Files.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());

                    if (file != null)
                    {
                        var fileSaveOperation = await _fileSaveProvider.SaveFilesAsync(docCacheObj, new List<SavableFile>
                        {
                            new CommonSavableFile(file, FileSaverUtils.GetSavableFileName(docCacheObj, file))
                        }, tempDir, CreateSaveOptions());

                        // Only XPS- or PDF-like result paths are kept. The first becomes the file
                        // and the second, if present, becomes its print version; for example, two
                        // results give a file plus a print version, and one result gives no print
                        // version.
                        var resultPathes = fileSaveOperation.Where(s => s.IsXpsOrPdfAlike()).ToList();

                        var path = resultPathes.FirstOrDefault(); 
                        var docTitle = docCacheObj.GetTitle();
                        if (path != null)
                        {
                            var fileInfo = new FileInfo(path, docTitle);

                            fileInfo.PrintVersionFilePath = resultPathes.Skip(1).FirstOrDefault();

                            // Changes to the list and to progress go through the UI dispatcher and
                            // are awaited before the next document starts.
                            await _dialogService.UiThreadDispatcher.InvokeAsync(() =>
                            {
                                _filesListPreviewModel.AddFile(fileInfo, docCacheObj.Id, docCacheObj.ParentId).Icon = ByteImageConverter.Convert(docCacheObj.Type.Icon);
                                _progressHandler.IncrementProgress(docTitle);
                            });
                        }
                        else if (!_needSkipAll)
                        {
                            // Once the user has chosen to apply their answer to all, later
                            // failures are skipped without a dialog.
                            ShowDialog(doc, file);
                        }
                    }
                    else if (!docCacheObj.Type.Name.Equals(ShortcutTypeName) && !docCacheObj.Id.Equals(DObject.RootId) && docCacheObj.Children.Any())
                    {
                        // Reached only for objects without an XPS/PDF file that are not shortcuts,
                        // are not the root and have children.
                        await _dialogService.UiThreadDispatcher.InvokeAsync(() => _filesListPreviewModel.AddGroup(docCacheObj, docCacheObj.Type.Icon));
                    }

                    // Checked after each document, so an abort answer stops the loop before the
                    // next one starts.
                    if (_needAbort)
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _progressHandler.CloseProgress(result: false);
                return;
            }
            catch (Exception ex)
            {
                _exceptionListener.HandleError(ex);
                _progressHandler.CloseProgress(result: false);
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns for cancellation and abort.
                _progressHandler.CloseProgress(result: true);
                closeAction();
            }
        }

        internal static FileSaverOptions CreateSaveOptions()
        {
            // Requests source files and print versions with graphic layers included, overwriting
            // existing files in the target folder.
            return new FileSaverOptions()
                                    .WithSaveSourceFiles(true)
                                    .WithSavePrintVersion(true)
                                    .WithGraphicLayerOption(GraphicLayerOption.Include)
                                    .WithOverwrite(true);
        }

        private void ShowDialog(IObject obj, INFile file)
        {
            var dialogTitles = new TaskDialogTitlesInfo
            {
                Title = Resources.DownloadingDocuments,
                SubTitle = Resources.BatchPrintLoadError + obj.Title + "/'",
                SkipTitle = Resources.BatchPrintSkipElement
            };

            var taskDialog = new TaskDialogViewModel(file.Name, _completeToken, dialogTitles);
            _dialogService.ShowDialogOnUiThread(taskDialog, DialogOptions.FixedSizeDialogOptions);
        }
    }
}
