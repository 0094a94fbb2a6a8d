/*
 * Publishes files from the local storage view into the repository documents they belong to, either
 * as a new version or appended onto the current one, and refreshes attributes from such files.
 * Each public operation runs inside a long-process dialog and goes through the paths one at a
 * time. For each path it finds the managed document, turns the file into a document body through a
 * file handler or the converter, and builds the change in a fresh modifier. Barcode labels are
 * updated in the same modifier before it is applied. BuildReason and CopyRelations are helpers
 * shared by the publish paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.ObjectCard;
using Welletec.Pilot.ClientCore.Extensions;
using Welletec.Pilot.Client.Xps.Labels;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;
using Welletec.Pilot.XpsRender.Merger;
using Pri.LongPath;
using File = Pri.LongPath.File;
using Path = Pri.LongPath.Path;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Signatures;
using Welletec.Pilot.SDK;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;
using DocumentSignature = Welletec.Pilot.DataModifier.DocumentSignature;
using FileHandlerSource = Welletec.Pilot.SDK.FileHandlerSource;
using IFileHandler = Welletec.Pilot.SDK.IFileHandler;

namespace Welletec.Pilot.Client.PilotStorage
{
    /// <summary>
    /// Gets every collaborator through the constructor and keeps no state between calls, apart from
    /// the values each method captures for its own dialog callbacks.
    /// </summary>
    class EcmStorageController : IEcmStorageController
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _contextWrapper;
        private readonly IPilotStorage _storage;
        private readonly IFileConverter _fileConverter;
        /// <summary>
        /// Comes from the view-model context once, at construction. It gets the first chance to
        /// turn a source file into output files before the general converter is tried.
        /// </summary>
        private readonly IFileHandler _fileHandlerAggregator;

        public EcmStorageController(IViewModelContext viewModelContext, IDialogService dialogService,
            IContextWrapper contextWrapper, IPilotStorage storage,IFileConverter fileConverter)
        {
            _viewModelContext = viewModelContext;
            _dialogService = dialogService;
            _contextWrapper = contextWrapper;
            _storage = storage;
            _fileConverter = fileConverter;
            _fileHandlerAggregator = viewModelContext.FileHandlerAggregator;
        }

        /// <summary>
        /// The reason is placed before the generated "published from" text in the snapshot
        /// description. A cancelled path is skipped without stopping the loop, because
        /// OperationCanceledException is caught inside the loop.
        /// </summary>
        public void Publish(IEnumerable<string> filenames, string reason = null)
        {
            // Resolved once before the dialog starts, so every path and every continuation shares
            // the same repository.
            var repository = _contextWrapper.GetRepository();
            _dialogService.ShowLongProcessDialog(Resources.PublishingFileProcessDescription,
                Resources.PublishingFileProcessName, Resources.PublishExceptionSolution, token =>
                {
                    foreach (var path in filenames)
                    {
                        try
                        {
                            var parent = _storage.GetFirstEcmDocumentItemByPath(path);
                            // A path with no managed document is skipped, and later paths are
                            // still published.
                            if (parent == null)
                                continue;

                            // The storage path is relative to the storage. Handlers, the converter
                            // and signature loading all need the absolute file path.
                            var absolutePath = PathConverter.GetAbsolutePath(path, _storage);

                            AttachedSignature attachedSignature;
                            // A file counts as signed only if loading succeeds and reports a
                            // supported document. Otherwise the variable is reset to null, so
                            // later branches test null alone.
                            attachedSignature =
                                AttachedSignature.TryLoad(absolutePath, out attachedSignature) &&
                                attachedSignature.IsSupportedDocument
                                    ? attachedSignature
                                    : null;

                            Task<string> convertTask;
                            List<string> additionalFiles;
                            // Three ways produce the body: a signed file gives its saved content,
                            // a handler gives its first output, and anything else goes to the
                            // asynchronous converter. Only the handler way yields additional
                            // files.
                            if (attachedSignature != null)
                            {
                                convertTask = Task<string>.Factory.StartNew(()=>attachedSignature.SaveContent(absolutePath), token);
                                additionalFiles = null;
                            }
                            else if (_fileHandlerAggregator.Handle(absolutePath, out var outputFiles,
                                FileHandlerSource.PilotStorage))
                            {
                                // The handler has already done its work synchronously. This task
                                // only wraps the first output so all three ways share one
                                // Task<string> shape. For example, outputs [a.xps, b.dwg] give
                                // body a.xps and additional files [b.dwg].
                                convertTask = Task<string>.Factory.StartNew(() => outputFiles.First(), token);
                                additionalFiles = outputFiles.Skip(1).ToList();
                            }
                            else
                            {
                                convertTask = _fileConverter.ConvertToDocumentAsync(absolutePath, token);
                                additionalFiles = null;
                            }

                            // Null when the path is not a stored project item. Later steps then
                            // make a plain snapshot instead of a publish relation and leave the id
                            // and date out of the reason.
                            var storageItem = _storage.GetProjectItem(path) as StoredProjectItem;
                            // Set inside the first continuation and read by the cleanup
                            // continuation, so the converted temporary file can be found and
                            // deleted.
                            string tempConvertedFilePath = "";
                            convertTask.ContinueWith(async task =>
                            {
                                // A failed conversion publishes nothing for this path, and the
                                // cleanup still runs.
                                if (task.IsFaulted)
                                    return;

                                tempConvertedFilePath = task.Result;

                                // Signed content is left untouched so its signatures stay valid.
                                // Only unsigned output gets the initial document info with the
                                // source id and file name.
                                if (attachedSignature == null)
                                    MergerEngine.WriteInitialFixedDocInfo(tempConvertedFilePath,
                                        storageItem?.StorageItem.Id.ToString(), Path.GetFileName(path));

                                var stringBuilder = BuildReason(reason, storageItem, path, Resources.PublishFrom);
                                // A new modifier is made for each path, so each file's changes are
                                // applied on their own.
                                var modifier = repository.NewModifier(MergeChangePolicy.ServerPriority);
                                var documentInfo = new DocumentInfo(tempConvertedFilePath, null, null, additionalFiles);

                                // For signed files the detached signatures travel with the
                                // document info, and the import is told to keep the content as it
                                // is.
                                if(attachedSignature != null)
                                {
                                    documentInfo.Signatures = attachedSignature.Signatures.Select(DocumentSignature.FromDetached).ToList();
                                    documentInfo.KeepContentUnchanged = true;
                                }

                                IObjectChangeBuilder ecmDocBuilder = null;
                                // When the source is a stored item, the publish relation records
                                // the source file id and its last write time. Otherwise only a
                                // snapshot with the reason text is created on the document.
                                if (storageItem != null)
                                {
                                    ecmDocBuilder = modifier.CreatePublishRelation(parent.StorageItem.Id, stringBuilder.ToString(),
                                        storageItem.StorageItem.Id, storageItem.LastWriteTime, true);
                                }
                                else
                                {
                                    ecmDocBuilder = modifier.EditObject(parent.StorageItem.Id)
                                        .CreateSnapshot(stringBuilder.ToString());
                                }

                                new XpsImportManager(_dialogService.UiThreadDispatcher, _viewModelContext.Context).Process(
                                    documentInfo, ecmDocBuilder, _contextWrapper.GetFileStorage(), false, null,
                                    repository, modifier);

                                // Labels are refreshed in the same modifier, so they are applied
                                // together with the new version.
                                await new PilotBarcodeLabelsUpdater(new List<IObject> {parent.StorageItem}, repository,
                                        _contextWrapper, _dialogService, new ExceptionInvoker(), modifier)
                                    .UpdateAsync();

                                // Apply is called only when the import or the label update
                                // actually recorded changes.
                                if (modifier.AnyChanges())
                                    modifier.Apply();
                            }, token).ContinueWith(task =>
                            {
                                if (File.Exists(tempConvertedFilePath))
                                    File.Delete(tempConvertedFilePath);
                            });

                            // Blocks the dialog's worker until conversion finishes. A cancelled
                            // token throws OperationCanceledException here, and that exception is
                            // caught below.
                            convertTask.Wait(token);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                });
        }

        /// <summary>
        /// Returns the caller's reason, with the formatted source line added only when a stored
        /// item exists. Example: reason "Fix" with a format of "{0} {1}" gives "Fix plan.dwg
        /// 01.02.2024 10:00". A null or empty reason yields only the formatted part, with no
        /// leading space.
        /// </summary>
        private static StringBuilder BuildReason(string reason, StoredProjectItem storageItem, string path,
            string publishFromText)
        {
            // A null reason gives an empty builder, so a missing stored item with a null reason
            // produces an empty description.
            var stringBuilder = new StringBuilder(reason);
            if (storageItem != null)
            {
                if (!string.IsNullOrEmpty(reason))
                    stringBuilder.Append(" ");

                // The last write time is shown in local time, in the same format the snapshot view
                // uses.
                stringBuilder.Append(string.Format(publishFromText, Path.GetFileName(path),
                    storageItem.LastWriteTime.ToLocalDateTime().ToString(FileSnapshotViewModel.SnapshotDateFormat)));
            }

            return stringBuilder;
        }

        /// <summary>
        /// Merges the converted file onto the document's current xps or pdf body, rather than
        /// replacing it, and publishes the result as a new version.
        /// </summary>
        public void AppendPublish(IEnumerable<string> filenames)
        {
            var repository = _contextWrapper.GetRepository();
            // Set by worker continuations and read by the completion callback. The error dialog is
            // shown once after all paths, not once per path.
            bool hasError = false;
            _dialogService.ShowLongProcessDialog(Resources.PublishingFileProcessDescription,
                Resources.PublishingFileProcessName, Resources.PublishExceptionSolution, token =>
                {
                    foreach (var path in filenames)
                    {
                        try
                        {
                            var parent = _storage.GetFirstEcmDocumentItemByPath(path);
                            // A path with no managed document is skipped, and later paths are
                            // still appended.
                            if (parent == null)
                                continue;

                            var absolutePath = PathConverter.GetAbsolutePath(path, _storage);

                            // The document wrapper supplies the file list, and the downloader
                            // fetches the stored body of the chosen file.
                            var document = new DocumentObject(parent.StorageItem, true);
                            var downloader = new UpdatableXpsOrPdfPartDownloader(document.DObject,
                                _contextWrapper.GetFileLoadOperationFactory(),
                                repository, new GraphicElementContentFactory(_dialogService.UiThreadDispatcher),
                                _dialogService.UiThreadDispatcher);

                            // Only the first xps- or pdf-like file of the document is treated as
                            // the body to append to. A document without one is skipped.
                            var oldFile = document.Files.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());
                            if (oldFile == null)
                                continue;

                            string oldFileBody = null;
                            // Gives a stream factory. The body is copied into a temporary file
                            // named with a new GUID and the original extension, so the merge gets
                            // a real file of the same type.
                            var oldFileFunc = downloader.DownloadBody(oldFile);
                            oldFileBody = Path.Combine(SpecialDirectoryProvider.GetTempPath(),
                                Guid.NewGuid() + Path.GetExtension(oldFile.Name));
                            using (var oldFileStream = oldFileFunc.Invoke())
                            using (var fileStream = File.Create(oldFileBody))
                                oldFileStream.CopyTo(fileStream);

                            Task<string> convertTask;
                            List<string> additionalFiles;
                            // No signature check is made here, so only the handler and the
                            // converter can produce the new part.
                            if (_fileHandlerAggregator.Handle(absolutePath, out var outputFiles,
                                FileHandlerSource.PilotStorage))
                            {
                                convertTask = Task<string>.Factory.StartNew(() => outputFiles.First(), token);
                                additionalFiles = outputFiles.Skip(1).ToList();
                            }
                            else
                            {
                                convertTask = _fileConverter.ConvertToDocumentAsync(absolutePath, token);
                                additionalFiles = null;
                            }

                            // Null when the path is not a stored item. The merge then gets null id
                            // and title, and the version is made as a plain snapshot.
                            var storageItem = _storage.GetProjectItem(path) as StoredProjectItem;
                            convertTask.ContinueWith(async task =>
                            {
                                if (task.IsFaulted)
                                    return;

                                var result = task.Result;
                                // The merge works only on two bodies of the same kind. For
                                // example, an old ".xps" body with a new ".pdf" result sets the
                                // error flag and publishes nothing. The ordinal comparison also
                                // treats ".XPS" and ".xps" as different.
                                if (!Path.GetExtension(oldFileBody).Equals(Path.GetExtension(result)))
                                {
                                    hasError = true;
                                    return;
                                }

                                string mergedDocumentPath = null;
                                var provider = new DocumentContentProvider(_dialogService.UiThreadDispatcher,
                                    repository);
                                var merger = new MergerEngine(null, new ExceptionInvoker(), provider);
                                // Pdf bodies are merged with the stored item's title. Xps bodies
                                // are merged with the source file name as document info.
                                if (oldFileBody.IsPdfAlike())
                                    mergedDocumentPath = await merger.MergeTwoPdfDocumentsAsync(oldFileBody, result,
                                        storageItem?.StorageItem.Id.ToString(), storageItem?.StorageItem.Title);
                                else
                                    mergedDocumentPath = await merger.MergeTwoDocumentsAsync(oldFileBody, result,
                                        storageItem?.StorageItem.Id.ToString(), Path.GetFileName(path));

                                var modifier = repository.NewModifier(MergeChangePolicy.ServerPriority);
                                var documentInfo = new DocumentInfo(mergedDocumentPath, null, null, additionalFiles);

                                // Appending has no user reason, so the description comes only from
                                // the appending format, and only when a stored item exists.
                                var stringBuilder = BuildReason(string.Empty, storageItem, path,
                                    Resources.PublishedFromAppending);

                                IObjectChangeBuilder ecmDocBuilder = null;
                                if (storageItem != null)
                                {
                                    ecmDocBuilder = modifier.CreatePublishRelation(parent.StorageItem.Id,
                                        stringBuilder.ToString(),
                                        storageItem.StorageItem.Id, storageItem.LastWriteTime, true);

                                    // Publish relations from the document's children are carried
                                    // over so they stay attached after the appended version is
                                    // created.
                                    CopyRelations(ecmDocBuilder, modifier, parent,
                                        parent.StorageItem.Children.Select(x => repository.GetObject(x.ObjectId)));
                                }
                                else
                                {
                                    ecmDocBuilder = modifier.EditObject(parent.StorageItem.Id)
                                        .CreateSnapshot(stringBuilder.ToString());
                                }

                                new XpsImportManager(_dialogService.UiThreadDispatcher, _viewModelContext.Context).Process(
                                    documentInfo, ecmDocBuilder, _contextWrapper.GetFileStorage(), false, null,
                                    repository, modifier);

                                await new PilotBarcodeLabelsUpdater(new List<IObject> {parent.StorageItem}, repository,
                                        _contextWrapper, _dialogService, new ExceptionInvoker(), modifier)
                                    .UpdateAsync();

                                if (modifier.AnyChanges())
                                    modifier.Apply();
                            }, token);

                            convertTask.Wait(token);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                }, () =>
                {
                    // Runs after the worker loop ends, and reports a mismatched extension from any
                    // path as one error.
                    if (hasError)
                        _dialogService.ShowError(Resources.AppendPublishingFileErrorDifferentExtensions);
                });
        }

        /// <summary>
        /// Carries over each child file's publish relation that pointed at the document's current
        /// version, so it stays linked after the new version is created.
        /// </summary>
        private static void CopyRelations(IObjectChangeBuilder ecmDocBuilder, IModifier modifier,
            StoredProjectItem ecmDoc, IEnumerable<IObject> files)
        {
            // The current snapshot's creation time serves as the version id that the relations are
            // matched against.
            var currentVersion = ecmDoc.StorageItem.ActualFileSnapshot.Created;
            foreach (var file in files)
            {
                // Only a publish relation that targets this document and this exact version is
                // copied. Relations to older versions are left behind.
                var publishedRelation =
                    file.Relations.FirstOrDefault(x =>
                        x.Type == RelationType.Publish && x.TargetId == ecmDoc.StorageItem.Id &&
                        x.VersionId == currentVersion);

                // A default relation with an empty Id means no match, so that file is skipped. A
                // match is copied under the file's own current snapshot time.
                if (publishedRelation.Id != Guid.Empty)
                    ecmDocBuilder.CopyRelation(file.Id, file.ActualFileSnapshot.Created, publishedRelation);
            }
        }

        /// <summary>
        /// Goes through each path's managed document and passes the local file to the document
        /// processor, which updates the repository object from it. No modifier is created here.
        /// </summary>
        public void UpdateFilesAttributes(IEnumerable<string> filenames)
        {
            var repository = _contextWrapper.GetRepository();
            _dialogService.ShowLongProcessDialog(Resources.UpdatingFilesAttributesProcessDescription,
                Resources.UpdatingFilesAttributesName, string.Empty, token =>
                {
                    foreach (var path in filenames)
                    {
                        try
                        {
                            var storageItem = _storage.GetFirstEcmDocumentItemByPath(path);
                            if (storageItem == null)
                                return;

                            var absolutePath = PathConverter.GetAbsolutePath(path, _storage);

                            var previewDocument = repository.GetObject(storageItem.StorageItem.Id);
                            // The processor gets the repository object instead of the storage
                            // item, so it works on the object as the repository currently holds
                            // it.
                            _viewModelContext.DocumentProcessor.Process(absolutePath, previewDocument);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                });
        }
    }
}
