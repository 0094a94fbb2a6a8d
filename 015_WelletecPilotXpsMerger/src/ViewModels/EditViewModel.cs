/*
 * Drives the page-editing screen of a document merger: it builds a toolbar, wires commands to the
 * page editor, and turns the edited page list plus the bookmark tree into one composed file. The
 * constructor subscribes to files-list and page-editor events, then creates the commands before
 * the toolbar so toolbar items can bind to them. Every change to the page collection re-enables
 * the save menu, adds the go-to-page input once, refreshes page counts and re-queries command
 * availability. Saving to disk, saving to a project, the public SaveTo and printing all go through
 * SaveComposedDocumentAsync, which applies the current merge settings and returns a temporary file
 * path that each caller then moves, passes on or opens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Printer;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Bookmarks;
using GongSolutions.Wpf.DragDrop;
using Welletec.Pilot.Theme.Tools;
using System.IO;
using Welletec.Pilot.XpsMerger.Another;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsMerger.Properties;
using Welletec.Pilot.Theme;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK.Toolbar;
using Welletec.Pilot.PluginLoader.ClientHost.Toolbar;

namespace Welletec.Pilot.XpsMerger.ViewModels
{
    /// <summary>
    /// Also serves as a drag-and-drop target; DragOver and Drop pass the drop info straight to the
    /// page editor.
    /// </summary>
    public class EditViewModel : PropertyChangedBase, IDropTarget
    {
        /// <summary>
        /// Name of the go-to-page input item. It is not created in InitToolbar but added on the
        /// first page-collection change, and the page-selected handler looks it up by this name.
        /// </summary>
        private const string TOOLBAR_INPUT_ITEM = "tbiGoToPage";

        private readonly IComposerDialogService _dialogService;
        private readonly IPrintDialogFactory _printDialogFactory;
        private readonly IFilesListPreviewModel _filesListPreviewModel;
        private readonly ObservableCollection<IToolbarItem> _toolbarItems;
        private readonly ToolbarBuilder _toolbarBuilder;

        private readonly MergerEngine _mergerEngine;
        private readonly IExtensionsService _extensionsService;
        private readonly IProgressHandler _progressHandler;
        private readonly IMergeSettings _mergeSettings;
        private readonly IComposedDocumentReceiver _documentReceiver;

        /// <summary>
        /// Only handed on to the print dialog.
        /// </summary>
        private IProjectionsRepository _repository;
        private BookmarkViewModel _bookmarkViewModel;

        private DelegateCommand _saveToProjectCommand;
        private DelegateCommand _saveToDiskCommand;
        private DelegateCommand _printCommand;
        private DelegateCommand _numerationCommand;
        private DelegateCommand _showSettingsCommand;
        private DelegateCommand<string> _goToPageCommand;

        /// <summary>
        /// documentReceiver is optional; when it is null, the save submenu gets no "save to
        /// project" entry and that command can never execute.
        /// </summary>
        public EditViewModel(IComposerDialogService dialogService,
            IFilesListPreviewModel filesListPreviewModel,
            IExceptionListener exceptionListener,
            IPrintDialogFactory printDialogFactory,
            IMergeSettings mergeSettings,
            IExtensionsService extensionsService,
            IDocumentContentProvider contentProvider,
            IProgressHandler progressHandler,
            IProjectionsRepository repository,
            IComposedDocumentReceiver documentReceiver = null)
        {
            _dialogService = dialogService;
            _filesListPreviewModel = filesListPreviewModel;
            _printDialogFactory = printDialogFactory;
            _mergeSettings = mergeSettings;
            _repository = repository;
            _extensionsService = extensionsService;
            _progressHandler = progressHandler;
            _documentReceiver = documentReceiver;

            // The hint depends on whether any file nodes exist, so a files-list change only needs
            // to re-raise CanShowHint.
            _filesListPreviewModel.FilesChanged += FilesListChanged;
            _toolbarItems = new ObservableCollection<IToolbarItem>();
            _toolbarBuilder = new ToolbarBuilder(_toolbarItems);
            _mergerEngine = new MergerEngine(_progressHandler, exceptionListener, contentProvider);
            EditPagesViewModel = new EditPagesViewModel(_mergeSettings);
            EditPagesViewModel.Pages.CollectionChanged += OnPagesChanged;
            // Uses the last selected page and moves the go-to-page input to its destination page
            // number; with no selection it returns early and the input keeps its old position.
            EditPagesViewModel.OnPageSelected += (s, a) =>
            {
                var page = EditPagesViewModel.SelectedPages.LastOrDefault();
                if (page == null) return;
                var input = _toolbarItems.First(t => t.Name.Equals(TOOLBAR_INPUT_ITEM)) as IToolbarInputItem;
                input?.SetCurrentPosition(page.DestinationPageNumber);
            };
            EditPagesViewModel.PagesRemoved += OnPagesRemoved;
            EditPagesViewModel.DestinationPageNumbersReseted += OnDestinationPageNumbersReseted;

            // Commands must exist before InitToolbar runs, because most toolbar items receive the
            // command fields and EditPagesViewModel command properties directly; reversing the
            // order would hand them null commands.
            InitCommands();
            InitToolbar();
            // Created last; bookmark removal, AddBookmark and document composition all read this
            // instance.
            BookmarkViewModel = new BookmarkViewModel(false);
        }

        /// <summary>
        /// When the editor resets destination page numbers, numeration is re-applied with the
        /// current toggle state.
        /// </summary>
        private void OnDestinationPageNumbersReseted(object sender, EventArgs eventArgs)
        {
            UpdatePageNumeration();
        }

        private void FilesListChanged(object sender, EventArgs eventArgs)
        {
            NotifyOfPropertyChange("CanShowHint");
        }

        private void InitToolbar()
        {
            // Clearing first means the toolbar is always rebuilt from an empty builder.
            _toolbarBuilder.Clear();
            ((VisualElements.Tools.IToolbarMenuButtonItemBuilder)_toolbarBuilder.AddMenuItem("tbiSave")
                .WithHeader(VisualElements.Properties.Resources.SaveString)
                .WithIcon(Icons.Instance.SaveIcon)
                .WithIsEnabled(false))
                .SubmenuRequested += (o, e) =>
                {
                    // The submenu is filled each time it is requested, so the project entry shows
                    // only when a receiver was supplied; the save menu itself starts disabled and
                    // OnPagesChanged enables it.
                    if (_documentReceiver != null)
                        e.Builder.AddButtonItem("tbiSaveToProject")
                            .WithCommand(_saveToProjectCommand);
                    e.Builder.AddButtonItem("tbiSaveToDisk")
                        .WithCommand(_saveToDiskCommand);
                };
            _toolbarBuilder.AddButtonItem("tbiZoomIn").WithCommand(EditPagesViewModel.ZoomInCommand);
            _toolbarBuilder.AddButtonItem("tbiZoomOut").WithCommand(EditPagesViewModel.ZoomOutCommand);
            _toolbarBuilder.AddButtonItem("tbiSetActualSize").WithCommand(EditPagesViewModel.SetActualSizeCommand);
            _toolbarBuilder.AddButtonItem("tbiPrint").WithCommand(_printCommand);
            _toolbarBuilder.AddButtonItem("tbiRotateRight").WithCommand(EditPagesViewModel.RotateRightCommand);
            _toolbarBuilder.AddButtonItem("tbiRotateLeft").WithCommand(EditPagesViewModel.RotateLeftCommand);
            // The toggle's checked state is taken from IsNumerationEnabled at build time; Numerate
            // flips the flag afterwards.
            _toolbarBuilder.AddToggleItem("tbiNumeration").WithIsChecked(IsNumerationEnabled).WithCommand(
                _numerationCommand);
            _toolbarBuilder.AddButtonItem("tbiShowSettings").WithCommand(_showSettingsCommand);
            _toolbarBuilder.AddButtonItem("tbiAddBookmark").WithCommand(EditPagesViewModel.AddBookmarkCommand);

            // Each toolbar plugin gets its own fresh context and a builder over the shared
            // toolbar; the builder is disposed as soon as that plugin's Build returns.
            var plugins = _extensionsService.GetService<IToolbar<XpsMergerContext>>().ToList();
            foreach (var plugin in plugins)
            {
                var context = new XpsMergerContext();
                using (var builder = new PluginToolbarBuilder<XpsMergerContext>(_toolbarBuilder, plugin, context))
                    plugin.Build(builder, context);
            }
        }

        private void GoToPage(string s)
        {
            // On non-numeric input such as "abc", TryParse leaves page at 0, and 0 is passed to
            // the editor as is.
            int page;
            int.TryParse(s, out page);
            EditPagesViewModel.GoToPage(page);
        }

        /// <summary>
        /// Read by the numeration toggle when the toolbar is built and by UpdatePageNumeration.
        /// </summary>
        public bool IsNumerationEnabled { get; set; }

        public BookmarkViewModel BookmarkViewModel
        {
            get { return _bookmarkViewModel; }
            set
            {
                _bookmarkViewModel = value;
                NotifyOfPropertyChange("BookmarkViewModel");
            }
        }

        public ObservableCollection<IToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        /// <summary>
        /// True only when the editor exists and holds at least one page; most command CanExecute
        /// predicates start with this check.
        /// </summary>
        public bool CanShowToolbar
        {
            get { return EditPagesViewModel != null && EditPagesViewModel.Pages.Any(); }
        }

        /// <summary>
        /// The hint shows when files are loaded but no page has been placed in the editor yet; for
        /// example, two file nodes and zero pages gives true.
        /// </summary>
        public bool CanShowHint
        {
            get { return _filesListPreviewModel.AllDocumentNodes.Any() && !EditPagesViewModel.Pages.Any(); }
        }

        private void OnPagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The save menu is enabled exactly when pages exist.
            _toolbarBuilder.GetMenuItem("tbiSave").WithIsEnabled(CanShowToolbar);
            // The go-to-page input is added only the first time, with a total of 1; the loop below
            // replaces that total with the real page count.
            if (_toolbarBuilder.GetInputItem(TOOLBAR_INPUT_ITEM) == null)
                _toolbarBuilder.AddInputItem(TOOLBAR_INPUT_ITEM)
                               .WithTotalCount(1)
                               .WithCommand(_goToPageCommand);
            if ((!EditPagesViewModel.Pages.Any())
                && _toolbarBuilder.GetMenuItem(TOOLBAR_INPUT_ITEM) != null)
                _toolbarBuilder.RemoveItemAt(_toolbarBuilder.Count);
            // Input items get the current page count, and each DelegateCommand re-queries
            // CanExecute, since its predicate depends on Pages and the selection.
            foreach (var button in ToolbarItems.OfType<IToolbarButtonItem>())
            {
                (button as IToolbarInputItem)?.SetTotalCount(EditPagesViewModel.Pages.Count);
                (button.Command as DelegateCommand)?.RaiseCanExecuteChanged();
            }
            // Raising all properties updates bindings to CanShowToolbar and CanShowHint together.
            NotifyOfAllPropertiesChanged();
        }

        /// <summary>
        /// For each removed page, checks whether another copy of the same source page (same file,
        /// same source page number) is still in the editor. If one copy is removed and another
        /// remains, Copied stays true; when the last copy goes, it becomes false.
        /// </summary>
        private void OnPagesRemoved(object sender, RemovedPagesEventArgs e)
        {
            foreach (var page in e.Pages)
            {
                var isAnyDestinationPageNumber =
                    EditPagesViewModel.Pages.Any(
                        p => p.FileInfo.Equals(page.FileInfo) && p.SourcePageNumber == page.SourcePageNumber);
                // File nodes with no FileInfo are skipped. Update is called on the matched node
                // even when no matching page info is found.
                var node = _filesListPreviewModel.AllDocumentNodes.FirstOrDefault(f => f.FileInfo != null && f.FileInfo.Equals(page.FileInfo));
                if (node != null)
                {
                    var pageInfo = node.FileInfo.PageInfos.FirstOrDefault(p => p.SourcePageNumber == page.SourcePageNumber);
                    if (pageInfo != null)
                    { 
                      pageInfo.Copied = isAnyDestinationPageNumber;
                    }
                    node.FileInfo.Update();
                }
            }
           // Bookmarks are removed after the copy flags are updated.
           RemoveBookmarks(e.Pages);
        }

        /// <summary>
        /// Removes every bookmark node whose page info equals one of the removed pages; every node
        /// is cast to BookmarkNode for the comparison.
        /// </summary>
        private void RemoveBookmarks(List<IPageInfo> pages)
        {
            foreach (var page in pages)
            {
                var nodes = BookmarkViewModel.AllNodes.Where(p => ((BookmarkNode)p).PageInfo.Equals(page));
                foreach (var node in nodes)
                {
                    node.RemoveSelf();
                }
            }

        }

        /// <summary>
        /// The CanExecute predicates here run again each time OnPagesChanged raises
        /// RaiseCanExecuteChanged.
        /// </summary>
        private void InitCommands()
        {
            _goToPageCommand = new DelegateCommand<string>(GoToPage);
            _saveToProjectCommand = new DelegateCommand(SaveToProject, () => CanShowToolbar && _documentReceiver != null)
            {
                Caption = _documentReceiver?.Caption ?? string.Empty,
                Icon = Icons.Instance.FileIcon
            };
            _saveToDiskCommand = new DelegateCommand(SaveToDisk, () => CanShowToolbar)
            {
                Caption = VisualElements.Properties.Resources.SaveToDisk,
                Icon = Icons.Instance.FileIcon
            };
            // Zoom in is allowed while the scale index is below the last index of
            // RenderScales.Scales; with five scales, index 3 allows it and index 4 blocks it.
            EditPagesViewModel.ZoomInCommand = new DelegateCommand(EditPagesViewModel.ZoomIn,
                () => CanShowToolbar && EditPagesViewModel.SelectedScale < RenderScales.Scales.Length - 1)
            {
                Hint = VisualElements.Properties.Resources.ZoomIn,
                Icon = Icons.Instance.ToolbarBtnZoomIn
            };
            // Zoom out stops at index 0.
            EditPagesViewModel.ZoomOutCommand = new DelegateCommand(EditPagesViewModel.ZoomOut,
                () => CanShowToolbar && EditPagesViewModel.SelectedScale > 0)
            {
                Hint = VisualElements.Properties.Resources.ZoomOut,
                Icon = Icons.Instance.ToolbarBtnZoomOut
            };
            // Disabled when the view is already at the actual-size scale.
            EditPagesViewModel.SetActualSizeCommand = new DelegateCommand(EditPagesViewModel.SetActualSize,
                () => CanShowToolbar && EditPagesViewModel.SelectedScale != RenderScales.ActualSizeScale)
            {
                Hint = VisualElements.Properties.Resources.SetActualSize,
                Icon = Icons.Instance.ToolbarBtnSetActualSize
            };
            _printCommand = new DelegateCommand(Print, () => CanShowToolbar)
            {
                Hint = VisualElements.Properties.Resources.Print,
                Icon = Icons.Instance.ToolbarPrintIcon
            };
            _numerationCommand = new DelegateCommand(Numerate, () => CanShowToolbar)
            {
                Hint = VisualElements.Properties.Resources.Number,
                Icon = Icons.Instance.NumerationIcon
            };
            _showSettingsCommand = new DelegateCommand(ShowSettings, () => CanShowToolbar)
            {
                Hint = VisualElements.Properties.Resources.SettingsCommandCaption,
                Icon = Icons.Instance.NumerationSettingsIcon
            };
            // Rotation and bookmarking also need at least one selected page.
            EditPagesViewModel.RotateRightCommand = new DelegateCommand(EditPagesViewModel.RotateRight,
                () => CanShowToolbar && EditPagesViewModel.HasSelectedPages)
            {
                Hint = VisualElements.Properties.Resources.RotateRight,
                Icon = Icons.Instance.RotateRightIcon
            };
            EditPagesViewModel.RotateLeftCommand = new DelegateCommand(EditPagesViewModel.RotateLeft,
                () => CanShowToolbar && EditPagesViewModel.HasSelectedPages)
            {
                Hint = VisualElements.Properties.Resources.RotateLeft,
                Icon = Icons.Instance.RotateLeftIcon
            };
            EditPagesViewModel.AddBookmarkCommand = new DelegateCommand(AddBookmark,
                () => CanShowToolbar && EditPagesViewModel.HasSelectedPages)
            {
                Hint = VisualElements.Properties.Resources.AddBookmark,
                Icon = Icons.Instance.AddBookmarkIcon
            };
        }

        public EditPagesViewModel EditPagesViewModel
        {
            get { return _editPagesViewModel; }
            set
            {
                _editPagesViewModel = value;
                NotifyOfPropertyChange("EditPagesViewModel");
            }
        }

        private EditPagesViewModel _editPagesViewModel;

        /// <summary>
        /// Static, so every instance shares it. It is null until the first successful save to disk
        /// and is sent to the dialog as an empty string until then.
        /// </summary>
        public static string InitialDirectoryPath;

        /// <summary>
        /// A null or empty temp path means nothing is handed to the receiver.
        /// </summary>
        private async void SaveToProject()
        {

            var tempFilePath = await SaveComposedDocumentAsync();

            if (!string.IsNullOrEmpty(tempFilePath))
            {
                _documentReceiver.Receive(tempFilePath);
            }
        }

        private async void SaveToDisk()
        {
            var files = string.Empty;

            // The filter is PDF if any page in the editor comes from a PDF-like file, otherwise
            // XPS; for example, three XPS pages and one PDF page give the PDF filter.
            if (_editPagesViewModel.Pages.Cast<IMergedPageInfo>().Any(x => FileExtensionHelper.IsPdfAlike(x.FileInfo.FilePath)))
                files += Resources.OpenDocumentPDFDocuments + " (*.pdf)|*.pdf";
            else
                files += Resources.OpenDocumentXPSDocuments + " (*.xps)|*.xps";

            var title = Resources.SaveAs;
            var directory = InitialDirectoryPath ?? string.Empty;

            string filePath;

            // The dialog returns a nullable bool, and only true continues; composition starts only
            // after the user has picked a path.
            var result = _dialogService.ShowSaveFileDialog(VisualElements.Properties.Resources.FinalDocument, directory, out filePath, files, title);

            if (result == true)
            {
                var tempFilePath = await SaveComposedDocumentAsync();
                if (string.IsNullOrEmpty(tempFilePath))
                    return;

                // The existing target is deleted because File.Move with two arguments throws when
                // the destination exists. The directory is remembered only after a successful
                // move.
                if (File.Exists(filePath))
                    File.Delete(filePath);
                File.Move(tempFilePath, filePath);
                InitialDirectoryPath = Path.GetDirectoryName(filePath);
            }
        }

        /// <summary>
        /// Public entry point that composes the document and returns the temp file path without
        /// moving it.
        /// </summary>
        public async Task<string> SaveTo()
        {
            return await SaveComposedDocumentAsync();
        }

        /// <summary>
        /// Progress is shown before composing. Merge settings are applied on every call, so changes
        /// made in the settings dialog take effect. The pages, bookmark list and the progress
        /// handler's cancellation token are passed in together.
        /// </summary>
        private async Task<string> SaveComposedDocumentAsync()
        {
            _progressHandler.ShowProgress(Resources.Preparation + "...",
                Resources.DocumentComposition,
                Resources.PagesProcessed,
                true);
            _mergerEngine.ApplyMergeSettings(_mergeSettings);

            return await _mergerEngine.ComposeDocumentAsync(_editPagesViewModel.Pages.Cast<IMergedPageInfo>().ToList(),
                ((BookmarkNode)BookmarkViewModel.RootNode).GetBookmarksList(),
                _progressHandler.CancellationToken);
        }

        /// <summary>
        /// Navigation callback given to each bookmark by AddBookmark; it jumps to the destination
        /// page of the selected bookmark and does nothing when no bookmark node is selected.
        /// </summary>
        public void GoToPage()
        {
            var selectedBookmark = BookmarkViewModel.SelectedNode as BookmarkNode;
            if (selectedBookmark == null) return;
            EditPagesViewModel.GoToPage(selectedBookmark.PageInfo.DestinationPageNumber);
        }

        /// <summary>
        /// Composes the document, then opens the print dialog on the UI dispatcher at
        /// ApplicationIdle priority so it shows after pending UI work.
        /// </summary>
        private async void Print()
        {
            Directory.CreateDirectory(Path.Combine(SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid().ToString()));

            var tempFilePath = await SaveComposedDocumentAsync();

            // The title is the temp file name in braces followed by file#source-page pairs joined
            // by "|", for example "{t.xps}a.xps#1|b.pdf#3".
            var printTitle = "{" + Path.GetFileName(tempFilePath) + "}" +
                             string.Join("|", _editPagesViewModel.Pages.Select(x => x.FileInfo.FileName + "#" + x.SourcePageNumber));
            if (string.IsNullOrEmpty(tempFilePath))
                return;

            _dialogService.UiThreadDispatcher.BeginInvoke(() =>
            {
                // The temp file stays open only while the printable is created and the modal
                // dialog runs; the using block closes it after ShowDialog returns.
                using (var xpsDocument = File.Open(tempFilePath, FileMode.Open))
                    _printDialogFactory.CreateView(
                        new XpsPrintable(xpsDocument.CreateMemoryStream(), _editPagesViewModel.Pages.Count, printTitle),
                        _repository,
                        _dialogService.UiThreadDispatcher,
                        _extensionsService,
                        new DummyClientCommandProvider())
                        .ShowDialog();
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Flips the flag and re-applies numeration straight away.
        /// </summary>
        private void Numerate()
        {
            IsNumerationEnabled = !IsNumerationEnabled;
            UpdatePageNumeration();
        }

        private void UpdatePageNumeration()
        {
            EditPagesViewModel.RefreshNumeration(IsNumerationEnabled);
        }

        private void ShowSettings()
        {
            // Numeration is re-applied only when the dialog returns true; false or null leaves the
            // pages as they are.
            var result = ShowSettingsDialog();
            if (result == true)
                UpdatePageNumeration();
        }

        private void AddBookmark()
        {
            var selected = EditPagesViewModel.SelectedPages.FirstOrDefault();
            if (selected != null)
                BookmarkViewModel.CreateBookmark(selected, GoToPage);
        }

        private bool? ShowSettingsDialog()
        {
            // The settings view model receives the current page count together with the shared
            // merge settings, which later compositions read.
            var vm = new MergeSettingsViewModel(_mergeSettings, _editPagesViewModel.Pages.Count);
            var view = new MergeSettingsView
            {
                DataContext = vm,
            };
            // The dialog is owned by the current owner window and shown modally, so this call
            // blocks until it closes.
            view.SetParentWindow(LayoutHelper.GetOwnerWindow());
            return view.ShowDialog();
        }

        public void DragOver(IDropInfo dropInfo)
        {
            EditPagesViewModel.DragOver(dropInfo);
        }

        public void Drop(IDropInfo dropInfo)
        {
            EditPagesViewModel.Drop(dropInfo);
        }
    }
}
