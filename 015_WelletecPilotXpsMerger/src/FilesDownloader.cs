/*
 * Walks a list of documents, saves the first XPS- or PDF-like file of each into the temp
 * directory, and adds the saved path to the preview list model on the UI thread while advancing
 * progress. Non-root objects without such a file but with children are added to the preview as
 * groups instead. When a save returns no path, a task dialog is shown; its completion callback
 * sets the abort and skip-all flags that the loop reads afterwards. Progress is reset at the
 * start, and in the finally block it is closed and the caller's close action is invoked, whatever
 * the outcome.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Welletec.Pilot.Client;
    using Welletec.Pilot.Client.Dialogs.TaskDialog;
    using Welletec.Pilot.Client.Properties;
    using Welletec.Pilot.Client.Xps.MultiSelect.FileSaver;
    using Welletec.Pilot.Client.XpsMerger;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.Controls;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.SDK;
    using Welletec.Pilot.VirtualFileSystem.GroupOperations;
    using Welletec.Pilot.VisualElements;
    using Welletec.Pilot.VisualElements.Dialogs;
    using Welletec.Pilot.VisualElements.Tools;

    /// <summary>
    /// Загружает xps\pdf файлы в кэш, создавая их там, по необходимости
    /// </summary>
    internal class FilesDownloader
    {
        private readonly IFilesListPreviewModel _filesListPreviewModel;
        private readonly IFileSaveProvider _fileSaveProvider;
        private readonly IDialogService _dialogService;
        private readonly IExceptionListener _exceptionListener;
        private readonly IProgressHandler _progressHandler;
        private readonly IValidationCompleteTokenSource _completeToken;
        /// <summary>
        /// Written only by the ValidationCompleted handler and overwritten with each dialog answer.
        /// Abort is checked after every document; skip-all suppresses any later error dialogs.
        /// </summary>
        private bool _needAbort;
        private bool _needSkipAll;

        internal FilesDownloader(IFilesListPreviewModel filesListPreviewModel, IFileSaveProvider fileSaveProvider,
            IDialogService dialogService, IExceptionListener exceptionListener, IProgressHandler progressHandler)
        {
            this._filesListPreviewModel = filesListPreviewModel;
            this._fileSaveProvider = fileSaveProvider;
            this._dialogService = dialogService;
            this._exceptionListener = exceptionListener;
            this._progressHandler = progressHandler;
            this._completeToken = new ValidationCompleteToken();
            // Every dialog created in ShowDialog shares this token, so any of them can update both
            // flags through this one handler.
            this._completeToken.ValidationCompleted += (s, a) =>
            {
                this._needAbort = a.Result.Action == TaskValidationAction.Abort;
                this._needSkipAll = a.Result.DoItForAll;
            };
        }

        internal async Task DownloadDocumentsAsync(List<IObject> documents, CancellationToken token, Action closeAction)
        {
            try
            {
                // The total is the document count, including folders, but only saved files call
                // IncrementProgress.
                this._progressHandler.ResetProgress(documents.Count);
                var tempDir = SpecialDirectoryProvider.GetTempPath();
                foreach (var doc in documents)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    var docCacheObj = new DocumentObject(doc, true);
                    // Only the first matching file of a document is saved; any further XPS/PDF
                    // files on it are ignored.
                    var file = docCacheObj.Files.FirstOrDefault(f => FileExtensionHelper.IsXpsOrPdfAlike(f.Name));
                    if (file != null)
                    {
                        var savableFile = new CommonSavableFile(file, FileSaverUtils.GetSavableFileName(docCacheObj, file));
                        // Asking for both source and print versions can make the provider return
                        // several paths, so the next line keeps the last XPS/PDF-like one. For
                        // example, with two such paths the second is used; with none the result is
                        // null.
                        var options = new FileSaverOptions().WithSaveSourceFiles(true).WithSavePrintVersion(true).WithOverwrite(true);
                        var filesToSave = new List<SavableFile> { savableFile };
                        var tempFilePath = (await this._fileSaveProvider.SaveFilesAsync(docCacheObj, filesToSave, tempDir, options)).LastOrDefault(FileExtensionHelper.IsXpsOrPdfAlike);
                        var docTitle = docCacheObj.GetTitle();
                        if (tempFilePath != null)
                        {
                            // The preview model is changed on the UI thread, and awaiting here
                            // adds the files in list order.
                            await this._dialogService.UiThreadDispatcher.InvokeAsync(() =>
                            {
                                var fileInfo = this._filesListPreviewModel.AddFile(new FileInfo(tempFilePath, docTitle), docCacheObj.Id, docCacheObj.ParentId);
                                fileInfo.Icon = ByteImageConverter.Convert(docCacheObj.Type.Icon);
                                this._progressHandler.IncrementProgress(docTitle);
                            });
                        }
                        else if (!this._needSkipAll)
                        {
                            this.ShowDialog(doc, file);
                        }
                    }
                    else
                    {
                        // Objects whose type name is exactly this string are neither saved nor
                        // grouped.
                        if (!docCacheObj.Type.Name.Equals("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8"))
                        {
                            //папка, загрузка не нужна, но нужно добавить в список для превью
                            if (!docCacheObj.Id.Equals(DObject.RootId) && docCacheObj.Children.Any())
                            {
                                // Only non-root objects with at least one child are added as
                                // groups; empty ones leave no entry.
                                await this._dialogService.UiThreadDispatcher.InvokeAsync(() =>
                                {
                                    this._filesListPreviewModel.AddGroup(docCacheObj, docCacheObj.Type.Icon);
                                });
                            }
                        }
                    }

                    // Checked after the document is handled, so an abort chosen in the dialog
                    // stops before the next one starts.
                    if (this._needAbort)
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                this._progressHandler.CloseProgress(false);
            }
            catch (Exception e)
            {
                this._exceptionListener.HandleError(e);
                this._progressHandler.CloseProgress(false);
            }
            finally
            {
                this._progressHandler.CloseProgress(true);
                closeAction.Invoke();
            }
        }

        private void ShowDialog(IObject obj, INFile file)
        {
            var titles = new TaskDialogTitlesInfo
            {
                Title = Resources.DownloadingDocuments,
                SubTitle = Resources.BatchPrintLoadError + obj.Title + "/\'",
                SkipTitle = Resources.BatchPrintSkipElement
            };

            // Passing the shared token links this dialog's answer to the abort and skip-all flags.
            var vm = new TaskDialogViewModel(file.Name, this._completeToken, titles);
            this._dialogService.ShowDialogOnUiThread(vm, DialogOptions.FixedSizeDialogOptions);
        }
    }
}
