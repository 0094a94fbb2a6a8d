/*
 * Lists the files to be merged and fills that list from three sources: documents picked in an
 * objects-explorer dialog, objects passed in directly, and a document stream that is copied to a
 * temp file. Picked or passed objects go to FindDocs, which starts a recursive loader and opens
 * the progress dialog. When the loader reports CalculationFinished, the handler detaches and hands
 * the found documents to FilesDownloader on a background task, using the progress handler's
 * cancellation token. The downloader's completion callback clears IsLoading, which ShowProgress
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.BatchPrint;
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsMerger;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.XpsRender.Merger;
using Microsoft.Practices.Prism.Commands;
using System.IO;
using log4net;
using Welletec.Pilot.XpsRender.Tools;
using DialogOptions = Welletec.Pilot.Controls.Dialogs.DialogService.DialogOptions;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.XpsMerger
{
    public class FilesListPreviewModel : FilesListPreviewModelBase
    {
        private readonly INodeSortingService _sortingService;
        private readonly IDialogService _dialogService;
        private readonly IContext _context;
        private readonly IConnectionListener _connectionListener;
        private readonly IProgressHandler _progressHandler;
        private readonly FilesDownloader _filesDownloader;
        private readonly ILog _logger = LogManager.GetLogger(typeof(FilesListPreviewModel));
        /// <summary>
        /// Replaced by each FindDocs call; each loader's handler detaches itself once that loader
        /// finishes.
        /// </summary>
        private ObjectsRecursiveLoader _docLoader;

        public FilesListPreviewModel(INodeSortingService sortingService, IDialogService dialogService, IContext context, IConnectionListener connectionListener,
                                     IFileSaveProvider fileSaveProvider, IExceptionListener exceptionListener, DelegateCommand generateDocumentCommand, IDocumentContentProvider contentProvider, IProgressHandler progressHandler)
            : base(new ComposerDialogService(dialogService), generateDocumentCommand, contentProvider, GetOpenFileFilter(), Resources.OpenExistingDocumentDialogCaption)
        {
            _sortingService = sortingService;
            _dialogService = dialogService;
            _context = context;
            _connectionListener = connectionListener;
            _progressHandler = progressHandler;
            // The downloader receives this instance together with the progress handler, so
            // downloads report through the same progress dialog.
            _filesDownloader = new FilesDownloader(this, fileSaveProvider, dialogService, exceptionListener, progressHandler);
            AddDocumentCommand = new DelegateCommand(AddDocument) {
                Caption = VisualElements.Properties.Resources.Documents,
                Icon = Icons.Instance.FileIcon
            };
            RemoveCommand.Hint = Resources.CommandRemoveHint;
            // Runs after AddDocumentCommand and the remove hint are set, the order FillAddSubmenu
            // needs if the toolbar build calls it.
            BuildToolbar();
        }

        /// <summary>
        /// Builds a node that can hold children and attaches it under the group whose ObjectId
        /// equals the object's ParentId.
        /// </summary>
        public void AddGroup(IDocumentObject documentObject, byte[] icon)
        {
            var groupNode = new DocumentNode(documentObject.Id)
            {
                CanIncludeChildObjects = true,
                ShowChildren = true,
                Title = documentObject.GetTitle(),
                Icon = ByteImageConverter.Convert(icon)
            };

            // With duplicate ids the last added group wins; a parent added after its child is not
            // found, so the child lands on the root.
            var owner = GroupNodes.LastOrDefault(g => g.ObjectId.Equals(documentObject.ParentId));
            if (owner != null)
                owner.AddChild(groupNode);
            else
                RootNode.AddChild(groupNode);
        }

        /// <summary>
        /// Copies the document's content to a temp file and adds it under the root with a new Guid,
        /// keeping the original name for display. Any failure is logged and reported to the
        /// callback as false; success reports true.
        /// </summary>
        public void AddFile(DocumentInfo document, Action<bool> completedCallback)
        {
            try
            {
                var tempName = IoUtils.GetSafeFileName(Path.GetFileNameWithoutExtension(document.Name), SpecialDirectoryProvider.GetTempPath(), Path.GetExtension(document.Name));
                using (var target = document.GetStream())
                {
                    // Rewinds the stream in case it was already read, so the whole content is
                    // copied.
                    target.Position = 0;
                    using (var file = File.Create(tempName))
                    {
                        target.CopyTo(file);
                    }
                }
                AddFile(new Welletec.Pilot.XpsRender.Merger.FileInfo(tempName, document.Name), Guid.NewGuid(), RootNode.ObjectId);
                completedCallback.Invoke(true);
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                completedCallback.Invoke(false);
            }
        }

        public void AddDocuments(IEnumerable<IObject> documents)
        {
            // Only the object ids are used; the loader fetches the objects again from the
            // repository.
            FindDocs(documents.Select(doc => doc.Id).ToList());
        }

        protected override void FillAddSubmenu(IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiAddDocument").WithCommand(AddDocumentCommand);
            builder.AddButtonItem("tbiAddFile").WithCommand(AddFileCommand);
        }

        /// <summary>
        /// Entries are "description|patterns" pairs joined by "|"; the first lists every supported
        /// format, and the last has no trailing bar so no empty entry follows it.
        /// </summary>
        private static string GetOpenFileFilter()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append($@"{Resources.OpenDocumentSupportedTypes} (*pdf,*.xps;*.oxps;*.edrwx;*.dwfx;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp;)|*.pdf;*.xps;*.oxps;*.edrwx;*.dwfx;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp|");  // all
            sb.Append($@"{Resources.OpenDocumentPDFDocuments} (*.pdf)|*.pdf|");
            sb.Append($@"{Resources.OpenDocumentOXPSDocuments} (*.oxps)|*.oxps|");
            sb.Append($@"{Resources.OpenDocumentEDRWXDocuments} (*.edrwx)|*.edrwx|");
            sb.Append($@"{Resources.OpenDocumentXPSDocuments} (*.xps)|*.xps|");
            sb.Append($@"{Resources.OpenDocumentDWFxDocuments} (*.dwfx)|*.dwfx|");
            sb.Append($@"{Resources.OpenDocumentGraphicFiles} (*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp)|*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp");
            return sb.ToString();
        }

        private void AddDocument()
        {
            var options = new DialogOptions(Resources.ProjectsExplorerTitle);
            var documents = _dialogService.ShowObjectsExplorerDialog(x => CanAddObjects(x), Resources.AttachCommandCaption, options, true);
            // A null result means the dialog was closed without a choice.
            if (documents == null)
                return;

            // Nodes that are not object-node view models become Guid.Empty and are still passed to
            // FindDocs.
            var docsGuids = documents.Select(node => (node as IObjectNodeViewModel)?.StorageItem.Id ?? Guid.Empty).ToList();
            FindDocs(docsGuids);
        }

        /// <summary>
        /// Sets IsLoading, which the downloader's completion callback resets; "..." is appended to
        /// the status text.
        /// </summary>
        private void ShowProgress(string info)
        {
            IsLoading = true;
            string process = Resources.DownloadingDocuments;
            const bool showProgressText = true;
            _progressHandler.ShowProgress(info + "...", process, Resources.DocumentsProcessed, showProgressText);
        }

        /// <summary>
        /// Accepts the selection at once if any object has children that pass the list-view filter.
        /// Otherwise it is accepted only if some object's current files include an XPS- or PDF-like
        /// file; an object whose type has files but has none of those gets (false, error text),
        /// while a selection whose types have no files gets (false, null) with no message.
        /// </summary>
        private Task<Tuple<bool, string>> CanAddObjects(IEnumerable<IObject> selectedObjects)
        {
            // Materialised once so the selection is not enumerated several times.
            IList<IObject> objects = selectedObjects as IList<IObject> ?? selectedObjects.ToList();
            var repo = _context.GetRepository();
            var isAnyDocumentObjectInListView = objects.Select(obj => obj.Children.Filter(new ListViewTypeFilter(() => repo))).Any(listViewChildren => listViewChildren.Any());
            if (isAnyDocumentObjectInListView)
                return Task.FromResult(new Tuple<bool, string>(true, null));

            bool hasDocumentsOrFolders = objects.Any(x => x.ActualFileSnapshot.Files.Any(file => FileExtensionHelper.IsXpsOrPdfAlike(file.Name)));
            bool displayError = !hasDocumentsOrFolders && objects.Any(x => x.Type.HasFiles);
            return Task.FromResult(new Tuple<bool, string>(hasDocumentsOrFolders,
                displayError ? Resources.NoXpsFilesInChosenElements : null));
        }

        private void FindDocs(IList<Guid> docsGuids)
        {
            // An empty id list starts no loader and opens no progress dialog.
            if (!docsGuids.Any())
                return;

            var repo = _context.GetRepository();
            _docLoader = new ObjectsRecursiveLoader(_sortingService, repo, _connectionListener, _dialogService.UiThreadDispatcher, new ListViewTypeFilter(() => repo), string.Empty);
            _docLoader.CalculationFinished += DocLoaderOnCalculationFinished;
            // Opened before GetDocuments so the cancellation token that ShowProgress creates is
            // the one the download will use.
            ShowProgress(Resources.Preparation);

            _docLoader.GetDocuments(docsGuids);
        }

        private void DocLoaderOnCalculationFinished(object sender, CalculationObjectsEventArgs e)
        {
            var docLoader = sender as ObjectsRecursiveLoader;
            if (docLoader == null)
                return;

            // Detaching ensures each loader feeds this handler once.
            docLoader.CalculationFinished -= DocLoaderOnCalculationFinished;

            // The download runs on a thread-pool task so the UI thread is not held while files are
            // fetched.
            Task.Factory.StartNew(() => _filesDownloader.DownloadDocumentsAsync(docLoader.Documents, _progressHandler.CancellationToken, () => { IsLoading = false; }));
        }
    }
}
