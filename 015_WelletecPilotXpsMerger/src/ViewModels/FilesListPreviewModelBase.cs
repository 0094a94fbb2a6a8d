/*
 * Keeps the tree of source files to be merged and shows the pages of whichever single file is
 * selected. Files come in through the open-file dialog or AddFiles, which turns images into a
 * temporary XPS or PDF and OXPS into XPS. AddFile then builds a DocumentNode, hangs it under a
 * group node or the root, and queues it with the preview loader. The instance hands itself to
 * PreviewRender, and Create takes a file with its page sizes, fills the file's page list on the UI
 * thread and refreshes the preview if that file is still selected. Command availability is
 * refreshed after each add, remove, rendered page or page-list change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsMerger.Another;
using Welletec.Pilot.XpsMerger.Render;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Specialized;

namespace Welletec.Pilot.XpsMerger.ViewModels
{
    public class FilesListPreviewModelBase : TreeViewModelBase, IFilesListPreviewModel, IEmptyPageCreator, IDisposable
    {
        /// <summary>
        /// Supplies the open-file dialog, error messages and the UI-thread dispatcher that Create
        /// uses.
        /// </summary>
        private readonly IComposerDialogService _dialogService;
        /// <summary>
        /// Supplied by the caller; this class only raises its CanExecuteChanged when the file set
        /// or the render state changes.
        /// </summary>
        private readonly DelegateCommand _generateDocumentCommand;
        private readonly ObservableCollection<IToolbarItem> _toolbarItems = new ObservableCollection<IToolbarItem>();

        /// <summary>
        /// Files are queued here with Add and dropped with RemoveFile; it is disposed in Dispose.
        /// </summary>
        private readonly IPreviewLoader _previewLoader;
        private readonly PreviewRender _previewRender;

        private readonly string _openFileFilter;
        private readonly string _openFileTitle;

        private PagesViewModel _pagesViewModel;
        /// <summary>
        /// Starts as true.
        /// </summary>
        private bool _embedGraphicElements = true;

        protected FilesListPreviewModelBase(IComposerDialogService dialogService, DelegateCommand generateDocumentCommand,
            Welletec.Pilot.XpsRender.Merger.IDocumentContentProvider contentProvider, string openFileFilter,
                string openFileTitle)
            : base(false)
        {
            _dialogService = dialogService;
            _generateDocumentCommand = generateDocumentCommand;
            _openFileFilter = openFileFilter;
            _openFileTitle = openFileTitle;

            CustomDropHandler = new CustomDropHandler();

            // The render has to exist before the loader, because the loader is built around it.
            _previewRender = new PreviewRender(this, contentProvider);
            _previewLoader = new PreviewLoader(_previewRender, log4net.LogManager.GetLogger("PreviewLoader"));

            // The root is a fresh DocumentNode with a random id that may hold children, so both
            // files and groups can sit under it.
            _rootNode = new DocumentNode(Guid.NewGuid()) { CanIncludeChildObjects = true };

            AddFileCommand = new DelegateCommand(AddFile)
            {
                Caption = Resources.Files,
                Icon = Icons.Instance.FileIcon
            };
            // Enabled only while at least one node is selected; Remove clears the selection and
            // re-raises CanExecuteChanged, so the button disables afterwards.
            RemoveCommand = new DelegateCommand(Remove, () => SelectedNodes != null && SelectedNodes.Any())
            {
                Caption = Resources.Remove,
                Icon = Icons.Instance.MinusIcon
            };

            PagesViewModel = new PagesViewModel();
            // The zoom commands' CanExecute depends on whether any pages exist, so each change to
            // the page list re-evaluates them through OnPagesChanged.
            PagesViewModel.Pages.CollectionChanged += OnPagesChanged;
            // Enabled only when pages exist and the scale index is below the last index of
            // RenderScales.Scales; with five scales, index 4 disables it.
            PagesViewModel.ZoomInCommand = new DelegateCommand(PagesViewModel.ZoomIn, () => PagesViewModel.Pages.Any() && PagesViewModel.SelectedScale < RenderScales.Scales.Length - 1)
            {
                Hint = Resources.ZoomIn,
                Icon = Icons.Instance.ToolbarBtnZoomIn
            };
            PagesViewModel.ZoomOutCommand = new DelegateCommand(PagesViewModel.ZoomOut, () => PagesViewModel.Pages.Any() && PagesViewModel.SelectedScale > 0)
            {
                Hint = Resources.ZoomOut,
                Icon = Icons.Instance.ToolbarBtnZoomOut
            };
            // Disabled while the current scale already equals RenderScales.ActualSizeScale or when
            // there are no pages.
            PagesViewModel.SetActualSizeCommand = new DelegateCommand(PagesViewModel.SetActualSize, () => PagesViewModel.Pages.Any() && PagesViewModel.SelectedScale != RenderScales.ActualSizeScale)
            {
                Hint = Resources.SetActualSize,
                Icon = Icons.Instance.ToolbarBtnSetActualSize
            };
            PagesViewModel.RotateRightCommand = new DelegateCommand(PagesViewModel.RotateRight, () => PagesViewModel.HasSelectedPages)
            {
                Hint = Resources.RotateRight,
                Icon = Icons.Instance.RotateRightIcon
            };
            PagesViewModel.RotateLeftCommand = new DelegateCommand(PagesViewModel.RotateLeft, () => PagesViewModel.HasSelectedPages)
            {
                Hint = Resources.RotateLeft,
                Icon = Icons.Instance.RotateLeftIcon
            };

            // A rendered page may complete a file, and that can enable generation; Dispose
            // unsubscribes.
            _previewRender.PageRendered += PreviewRenderOnPageRendered;
        }

        /// <summary>
        /// Read by the merger's CanGenerateDocument, which blocks generation while this is true.
        /// </summary>
        public bool IsLoading { get; protected set; }

        /// <summary>
        /// A plain delegate property, not an event; it is invoked after AddFile and after Remove.
        /// </summary>
        public EventHandler FilesChanged { get; set; }

        public CustomDropHandler CustomDropHandler { get; }

        public ObservableCollection<IToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        public PagesViewModel PagesViewModel
        {
            get { return _pagesViewModel; }
            set
            {
                _pagesViewModel = value;
                NotifyOfPropertyChange(() => PagesViewModel);
            }
        }

        /// <summary>
        /// A group node is not a DocumentNode, so selecting it passes null and clears the preview.
        /// </summary>
        public override NodeBase SelectedNode
        {
            get { return base.SelectedNode; }
            set
            {
                base.SelectedNode = value;
                var node = SelectedNode as DocumentNode;
                PagesViewModel.Show(node?.FileInfo);
            }
        }

        /// <summary>
        /// With more than one node selected the preview is cleared, since no single file can be
        /// shown.
        /// </summary>
        public override List<NodeBase> SelectedNodes
        {
            set
            {
                base.SelectedNodes = value;
                if (SelectedNodes != null && SelectedNodes.Count > 1)
                {
                    _pagesViewModel.Show(null);
                }
            }
        }

        public bool EmbedGraphicElements
        {
            get { return _embedGraphicElements; }
            set
            {
                _embedGraphicElements = value;
                NotifyOfPropertyChange(() => EmbedGraphicElements);
            }
        }

        /// <summary>
        /// A new list built from AllNodes on each read; it can hold nodes whose FileInfo is null,
        /// and callers check for that.
        /// </summary>
        public List<DocumentNode> AllDocumentNodes
        {
            get { return AllNodes.OfType<DocumentNode>().ToList(); }
        }

        /// <summary>
        /// Bookmarks are read from the file before the node is built. The parent is the last group
        /// node whose id matches parentId, and the root is used when none matches.
        /// </summary>
        public DocumentNode AddFile(XpsRender.Merger.FileInfo fileInfo, Guid objectId, Guid parentId)
        {
            var bookmarks = MergerEngine.LoadBookmarks(fileInfo.FilePath);
            var documentNode = new DocumentNode(fileInfo, objectId, bookmarks);

            var parent = GroupNodes.LastOrDefault(node => node.ObjectId.Equals(parentId));
            if (parent != null)
            {
                parent.AddChild(documentNode);
            }
            else
            {
                RootNode.AddChild(documentNode);
            }
            

            // Queues the file for rendering; its pages arrive later through Create.
            _previewLoader.Add(fileInfo);
            _generateDocumentCommand.RaiseCanExecuteChanged();
            SortByTitleCommand.RaiseCanExecuteChanged();

            // Selecting the new node shows its preview right away, even though it may have no
            // pages until rendering adds them.
            SelectedNode = documentNode;
            FilesChanged?.Invoke(this, EventArgs.Empty);
            return documentNode;
        }

        /// <summary>
        /// One PageInfo is added per size through the UI dispatcher, numbered from 1, so three
        /// sizes give pages 1, 2 and 3.
        /// </summary>
        public void Create(XpsRender.Merger.FileInfo fileInfo, List<Size> pageSizes)
        {
            _dialogService.UiThreadDispatcher.Invoke(() =>
            {
                for (int i = 0; i < pageSizes.Count; i++)
                {
                    fileInfo.AddPage(new PageInfo(null, fileInfo, i + 1) { PageWidth = pageSizes[i].Width, PageHeight = pageSizes[i].Height });
                }
            });

            // The preview is redrawn only when this file is still the selected node; otherwise the
            // new pages just wait in the file's list.
            if (!(SelectedNode is DocumentNode selectedNode) || !selectedNode.FileInfo.Equals(fileInfo)) return;

            _dialogService.UiThreadDispatcher.Invoke(() =>
            {
                PagesViewModel.Show(selectedNode.FileInfo);
            });
        }

        public void Dispose()
        {
            _previewRender.PageRendered -= PreviewRenderOnPageRendered;
            _previewLoader.Dispose();
        }

        /// <summary>
        /// Uses PagesViewModel's commands, so it must be called after construction. The Add submenu
        /// is filled through FillAddSubmenu each time it is requested.
        /// </summary>
        protected void BuildToolbar()
        {
            var builder = new ToolbarBuilder(_toolbarItems);
            builder.AddMenuItem("tbiAdd").WithHeader(Resources.AddString).WithIcon(Icons.Instance.PlusIcon)
                .SubmenuRequested += (o, e) =>
            {
                FillAddSubmenu(e.Builder);
            };
            builder.AddButtonItem("tbiRemove").WithCommand(RemoveCommand);
            builder.AddButtonItem("tbiGenerateDocument").WithCommand(_generateDocumentCommand);
            builder.AddButtonItem("tbiMoveUpFile").WithCommand(MoveUpFileCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiMoveDownFile").WithCommand(MoveDownFileCommand).WithShowCaption(false);
            builder.AddButtonItem("tbiSortByTitle").WithCommand(SortByTitleCommand);

            builder.AddSeparator();
            builder.AddButtonItem("tbiZoomIn").WithCommand(PagesViewModel.ZoomInCommand);
            builder.AddButtonItem("tbiZoomOut").WithCommand(PagesViewModel.ZoomOutCommand);
            builder.AddButtonItem("tbiSetActualSize").WithCommand(PagesViewModel.SetActualSizeCommand);
            builder.AddButtonItem("tbiRotateRight").WithCommand(PagesViewModel.RotateRightCommand);
            builder.AddButtonItem("tbiRotateLeft").WithCommand(PagesViewModel.RotateLeftCommand);
        }

        /// <summary>
        /// Derived classes can override this to add more entries to the Add submenu.
        /// </summary>
        protected virtual void FillAddSubmenu(IToolbarBuilder builder)
        {
            builder.AddButtonItem("tbiAddFile").WithCommand(AddFileCommand);
        }

        private void AddFile()
        {
            List<string> filePaths;
            // The starting folder is shared through EditViewModel.InitialDirectoryPath, and
            // AddFiles updates it.
            var openDialogResult = _dialogService.ShowOpenFileDialog(_openFileTitle, _openFileFilter, EditViewModel.InitialDirectoryPath, out filePaths);
            // A cancelled or closed dialog leaves the tree unchanged.
            if(openDialogResult != true) return;

            AddFiles(filePaths);
        }

        public void AddFiles(IEnumerable<string> filePaths)
        {
            foreach (var filepath in filePaths)
            {
                var path = filepath;
                // An image becomes a one-page temporary document. It is XPS when every document
                // directly under the root is XPS-like, including when there are none, and PDF
                // otherwise.
                if (Common.FileExtensionHelper.IsGraphicFile(filepath))
                {
                    if (RootNode.Children.OfType<DocumentNode>().All(x => Common.FileExtensionHelper.IsXpsAlike(x.FileInfo.FilePath)))
                    {
                        path = System.IO.Path.Combine(Common.SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid() + ".xps");
                        new XpsConstructor().CreateXpsFromImage(path, filepath);
                    }
                    else
                    {
                        path = System.IO.Path.Combine(Common.SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid() + ".pdf");
                        new Common.Pdf.PdfAConstructor().CreatePdfFromImage(path, filepath);
                    }
                }
                // The test uses the original path; a successful conversion replaces path. On
                // failure the error is shown and the method returns, so later files in the batch
                // are skipped, while files already added stay.
                if (Common.FileExtensionHelper.IsOxpsAlike(filepath))
                {
                    try
                    {
                        path = XpsConverter.ConvertOXpsToXps(path);
                    }
                    catch (OxpsConvertationException e)
                    {
                        _dialogService.ShowError(e.Message);
                        return;
                    }
                }
                // The node's title comes from the original file name, not from the temporary or
                // converted path.
                var documentNode = AddFile(new XpsRender.Merger.FileInfo(path, Path.GetFileName(filepath)), Guid.NewGuid(), RootNode.ObjectId);
				documentNode.Icon = FileTypeDescription.GetFileTypeDescription(filepath).Icon;
                // Remembers the folder of the last file added, for the next dialog.
                EditViewModel.InitialDirectoryPath = Path.GetDirectoryName(filepath);
            }
        }

        /// <summary>
        /// Only document nodes are removed from the loader; every selected node, group or file,
        /// takes itself out of its parent.
        /// </summary>
        private void Remove()
        {
            if (SelectedNodes == null || !SelectedNodes.Any()) return;

            foreach (var nodeBase in SelectedNodes)
            {
                if (nodeBase is DocumentNode doc)
                {
                    _previewLoader.RemoveFile(doc.FileInfo);
                }
                nodeBase.RemoveSelf();
            }
            SelectedNodes.Clear();
            RemoveCommand.RaiseCanExecuteChanged();
            SortByTitleCommand.RaiseCanExecuteChanged();
            _generateDocumentCommand.RaiseCanExecuteChanged();
            FilesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A finished page can set a file's AllPagesRendered, which generation depends on.
        /// </summary>
        private void PreviewRenderOnPageRendered(object sender, EventArgs eventArgs)
        {
            _generateDocumentCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only zoom and actual size depend on the page list; the rotate commands depend on the
        /// page selection instead.
        /// </summary>
        private void OnPagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PagesViewModel.ZoomInCommand.RaiseCanExecuteChanged();
            PagesViewModel.ZoomOutCommand.RaiseCanExecuteChanged();
            PagesViewModel.SetActualSizeCommand.RaiseCanExecuteChanged();
        }
    }
}
