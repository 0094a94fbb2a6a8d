/*
 * Runs the full-screen document viewer. When the store's list view model moves to a node, the
 * folder's viewable documents fill the strip. Each change of the strip's selected index loads that
 * document into a new read-only preview, which the store places in the window. The start snapshot
 * date, the start scroll position and the actual-version target are held here and read by the next
 * ShowSelected call; the date and position are then cleared. Only one file load is kept at a time:
 * it is cancelled before a new preview is made, and its completion runs on the UI thread and is
 * ignored once a newer preview has replaced its own.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Client.DocumentExplorer;
using Welletec.Pilot.Client.DocumentPreview;
using Welletec.Pilot.Client.Xps.Signature;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Sdk;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.Client.FullscreenView
{
    /// <summary>
    /// The full-screen viewer's model: the folder's list (FullscreenListViewModel: the documents
    /// of the open folder, its toolbar, the navigation panel over ListViewModel) and the preview
    /// of the selected document, which FullscreenContextStore places in the window's grid.
    /// </summary>
    public class FullscreenViewModel : PropertyChangedBase
    {
        private readonly FullscreenContextStore _store;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IViewModelContext _viewModelContext;
        private readonly DocumentContainerFactory _documentContainerFactory;
        /// <summary>
        /// Date of the snapshot the first shown document opens at; ShowSelected clears it after one
        /// use, so later documents open in their actual version.
        /// </summary>
        private DateTime? _startSnapshotDateUtc;
        /// <summary>
        /// Applied to the first preview only and then reset to null, so later documents open at
        /// their default position.
        /// </summary>
        private ScrollPosition _startScrollPosition;
        /// <summary>
        /// Id of the node that must open in its actual version; for that node the start date is
        /// ignored.
        /// </summary>
        private Guid? _actualVersionId;
        /// <summary>
        /// Load of the file now shown, kept so the next selection or Clear can cancel it.
        /// </summary>
        private IFileLoadOperation _fileLoadOperation;
        /// <summary>
        /// Context of the last successful load; disposed when a newer one replaces it and in Clear.
        /// </summary>
        private DocumentContext _documentContext;

        public FullscreenViewModel(FullscreenContextStore store, IContextThreadDispatcher dispatcher,
            IViewModelContext viewModelContext, DocumentContainerFactory documentContainerFactory)
        {
            _store = store;
            _dispatcher = dispatcher;
            _viewModelContext = viewModelContext;
            _documentContainerFactory = documentContainerFactory;
            FullscreenListViewModel = new FullscreenObjectsViewModel(store.GetToolbarItems());
            // Every change of the strip's selected index, arrow navigation included, opens the
            // chosen document.
            FullscreenListViewModel.SelectedIndexChanged += (s, e) => ShowSelected();
            // When the list moves to another node the strip is refilled; Clear unhooks this.
            ListViewModel.SelectedNodesChanged += OnListSelectedNodesChanged;
        }

        public IFullscreenListViewModel ListViewModel => _store.FullscreenListViewModel;

        public FullscreenObjectsViewModel FullscreenListViewModel { get; }

        public IPreviewModel PreviewModel { get; private set; }

        public FileSnapshotViewModel SelectedSnapshot { get; private set; }

        /// <summary>
        /// The version (by its date) and the place the first document opens at.
        /// </summary>
        public void SetStartSelectionOptions(DateTime snapshotDateUtc, ScrollPosition scrollPosition)
        {
            _startSnapshotDateUtc = snapshotDateUtc;
            _startScrollPosition = scrollPosition;
        }

        /// <summary>
        /// The open folder and the document shown, for the explorer to return to.
        /// </summary>
        public NavigationHistoryItem GetCurrentHistoryItem()
        {
            var parent = ListViewModel.Parent as NodeViewModel;
            var selected = FullscreenListViewModel.SelectedItem;
            // With no NodeViewModel folder open there is nothing to return to, so null is
            // returned; the selected item itself may be null.
            return parent == null ? null : new NavigationHistoryItem(parent, selected);
        }

        public bool CanShowNavigation() => ListViewModel.RootItem != null;

        public void ShowNavigation()
        {
            FullscreenListViewModel.ShowNavigation = !FullscreenListViewModel.ShowNavigation;
        }

        public bool CanNavigateLeft() => FullscreenListViewModel.SelectedIndex > 0;

        /// <summary>
        /// Example: with 5 objects, index 4 gives 4 &lt; 4, false, so right is disabled; index 0
        /// disables left.
        /// </summary>
        public bool CanNavigateRight() => FullscreenListViewModel.SelectedIndex < FullscreenListViewModel.Objects.Count - 1;

        public void NavigateLeft()
        {
            // Checked again so a command fired while disabled cannot move past either end.
            if (CanNavigateLeft())
                FullscreenListViewModel.SelectedIndex--;
        }

        public void NavigateRight()
        {
            if (CanNavigateRight())
                FullscreenListViewModel.SelectedIndex++;
        }

        /// <summary>
        /// An annotation's link: the target is shown in its folder, in its actual version.
        /// </summary>
        public void ShowInActualVersion(Guid targetId)
        {
            _actualVersionId = targetId;
            // The start date is dropped so the target cannot open at an earlier snapshot.
            _startSnapshotDateUtc = null;
            ListViewModel.ShowNode(new NavigationTarget(targetId), false, true);
        }

        public void Clear()
        {
            // Unhooked first so no list event refills the strip while the viewer is torn down.
            ListViewModel.SelectedNodesChanged -= OnListSelectedNodesChanged;
            ListViewModel.StopRenderPreview();
            // A completion that still arrives later is also dropped, because PreviewModel is null
            // and no longer matches its preview.
            CancelLoad();
            PreviewModel?.Clear(true);
            PreviewModel = null;
            _documentContext?.Dispose();
        }

        /// <summary>
        /// The list shows a node: its folder's documents (those with a file the viewer opens) fill
        /// the strip, the node is selected.
        /// </summary>
        private void OnListSelectedNodesChanged(object sender, SelectedNodesChangedEventArgs e)
        {
            var parent = ListViewModel.Parent;
            var selected = ListViewModel.SelectedItem;
            // Keeps only versionable nodes whose current files give a displayed file, so folders
            // and documents with nothing to show are left out; with no parent the strip is
            // emptied. The list's selected item is passed as the one to select.
            FullscreenListViewModel.SetObjects(parent?.Children.OfType<IVersionableObjectNodeViewModel>().Where(x => DocumentExplorerViewModel.GetDisplayedFile(x.CurrentFiles) != null).Cast<INodeViewModel>() ?? Enumerable.Empty<INodeViewModel>(), selected);
        }

        private void ShowSelected()
        {
            // A non-versionable item shows nothing and leaves the current preview in place.
            var node = FullscreenListViewModel.SelectedItem as IVersionableObjectNodeViewModel;
            if (node == null)
                return;

            // Snapshot choice, in order: the snapshot at the start date (unless this node is the
            // actual-version target), then the actual snapshot, then the first one; null if the
            // node has none. Example: start date set, other document, no snapshot of that date →
            // its actual snapshot.
            SelectedSnapshot = (_startSnapshotDateUtc.HasValue && node.Id != _actualVersionId
                    ? node.FileSnapshots.FirstOrDefault(x => x.DateUtc == _startSnapshotDateUtc.Value)
                    : null)
                ?? node.FileSnapshots.FirstOrDefault(x => x.IsActual)
                ?? node.FileSnapshots.FirstOrDefault();
            _startSnapshotDateUtc = null;
            // With no snapshot the node's current files are used.
            var file = DocumentExplorerViewModel.GetDisplayedFile(SelectedSnapshot?.Files ?? node.CurrentFiles);
            // Nothing displayable: the previous preview and its load stay as they are.
            if (file == null)
                return;

            var context = _store.ContextWrapper;
            var repository = context.GetRepository();
            var accessChecker = new AccessChecker(repository, _dispatcher, node.StorageItem);
            var dialogService = _store.DialogService;
            // The previous load is cancelled before the new preview is created.
            CancelLoad();
            // The store clears the document shown before and puts the new one in the window.
            var view = _documentContainerFactory.GetDocumentView(file.Name,
                new FullscreenAnnotationProxy(this, repository, _dispatcher, node.Id, _viewModelContext, accessChecker),
                new FullscreenRenderApp(_dispatcher), null, null, null, _store, accessChecker, new DefaultHandlerReciever(),
                _store.LongProcessDialogManager, _store.SkdRenderCommandsExtender, repository, context.GetExtensionsService(), dialogService);
            _store.DocumentChanged(view);
            PreviewModel = view.ViewModel;
            // With no snapshot the document counts as actual; this viewer never allows editing.
            PreviewModel.IsActual = SelectedSnapshot?.IsActual ?? true;
            PreviewModel.IsReadOnly = true;
            if (_startScrollPosition != null)
            {
                PreviewModel.PresetScrollPosition(_startScrollPosition);
                _startScrollPosition = null;
            }

            // Captured so the completion handler can tell whether its preview is still the one
            // shown.
            var previewModel = PreviewModel;
            _fileLoadOperation = context.GetFileLoadOperationFactory().Create(file);
            // The completion handler runs on the UI thread, where PreviewModel and
            // _documentContext are read and replaced.
            _fileLoadOperation.Completed += (s, e) => dialogService.OnUiThreadAsync(() =>
            {
                // A load that finishes after another selection or Clear is ignored, so an old
                // document never fills a newer preview.
                if (previewModel != PreviewModel)
                    return;
                if (((IFileLoadOperation)s).IsCompletedSuccessfully())
                {
                    // The previous context is disposed only once the new one is ready.
                    _documentContext?.Dispose();
                    _documentContext = e.ToDocumentContext();
                    previewModel.Show(_documentContext);
                }
                else
                {
                    // Any outcome other than success shows the error message in this preview.
                    previewModel.ShowErrorMessage();
                }
            });
            // The handler is attached before Start, so even a fast completion reaches it.
            _fileLoadOperation.Start();
        }

        private void CancelLoad()
        {
            // Only a running load is cancelled; the reference is dropped in every case.
            if (_fileLoadOperation != null && _fileLoadOperation.State == FileLoadOperationState.Running)
                _fileLoadOperation.Cancel();
            _fileLoadOperation = null;
        }
    }
}
