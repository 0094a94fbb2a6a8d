/*
 * Builds the editable output from the file tree. GenerateDocument copies every page of every file
 * into the edit view's page list, renumbers them, and rebuilds the bookmark tree so it mirrors the
 * file tree. A derived class supplies both view models through SetModels, which must run before
 * GenerateDocument. Generation is allowed only when files exist, none are loading, every file has
 * all its pages rendered and the edit list is still empty. The command is re-evaluated whenever
 * the edit page list changes.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Properties;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.Merger;
using Welletec.Pilot.XpsMerger.Another;
using Welletec.Pilot.XpsMerger.Render;
using Microsoft.Practices.Prism.Commands;
using System.Threading.Tasks;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsMerger.ViewModels
{
    public abstract class MergerViewModelBase : PropertyChangedBase, IDisposable
    {
        private readonly IComposerDialogService _dialogService;
        private readonly IProgressHandler _progressHandler;

        private FilesListPreviewModelBase _filesListPreviewModel;
        private EditViewModel _editViewModel;

        protected MergerViewModelBase(IComposerDialogService dialogService, IProgressHandler progressHandler)
        {
            _dialogService = dialogService;
            _progressHandler = progressHandler;
            GenerateDocumentCommand = new DelegateCommand(async () =>
            {
                await GenerateDocument();
            }, CanGenerateDocument)
            {
                Caption = Resources.GenerateDocument,
                Icon = Icons.Instance.GenerateDocumentIcon,
                Hint = Resources.GenerateDocumentHint
            };
        }

        protected DelegateCommand GenerateDocumentCommand { get; }

        public FilesListPreviewModelBase FilesListPreviewModel
        {
            get { return _filesListPreviewModel; }
            private set
            {
                _filesListPreviewModel = value;
                NotifyOfPropertyChange(() => FilesListPreviewModel);
            }
        }

        public EditViewModel EditViewModel
        {
            get { return _editViewModel; }

            private set
            {
                _editViewModel = value;
                NotifyOfPropertyChange(() => EditViewModel);
            }
        }

        protected void SetModels(FilesListPreviewModelBase filesListPreviewModel, EditViewModel editViewModel)
        {
            FilesListPreviewModel = filesListPreviewModel;
            EditViewModel = editViewModel;
            // Adding generated pages disables the command, since CanGenerateDocument needs an
            // empty edit list; clearing the list enables it again.
            EditViewModel.EditPagesViewModel.Pages.CollectionChanged += PagesListChanged;
        }

        /// <summary>
        /// Pages are copied on a worker task, and each clone is added through the UI thread.
        /// Renumbering and bookmarks run after the task ends.
        /// </summary>
        public async Task GenerateDocument()
        {
            if (_filesListPreviewModel.AllNodes == null) return;

            _progressHandler.ShowProgress("", Properties.Resources.GeneratingDocument, "", false);
            await Task.Factory.StartNew(() =>
            {
                foreach (var documentNode in _filesListPreviewModel.AllDocumentNodes)
                {
                    if (documentNode.FileInfo != null)
                        foreach (var page in documentNode.FileInfo.PageInfos)
                        {
                            // Cancellation only ends the copy loop. Pages already copied stay, and
                            // renumbering, bookmarks and CloseProgress(true) still run.
                            if (_progressHandler.CancellationToken.IsCancellationRequested) return;

                            _dialogService.OnUiThread(() =>
                            {
                                _editViewModel.EditPagesViewModel.Pages.Add(page.Clone());
                                _progressHandler.IncrementProgress(string.Format(Properties.Resources.PageCopied, page.SourcePageNumber));
                            });
                        }
                }
            });
            _editViewModel.EditPagesViewModel.ResetDestinationPageNumbers();
            AddBookmarks();
            _progressHandler.CloseProgress(true);
        }

        public virtual void Dispose()
        {
            _filesListPreviewModel.Dispose();
        }

        private void AddBookmarks()
        {
            // The default target is page 1, used by bookmarks that come before any file.
            IBookmarkPageInfo bookmarkPageInfo = new PageInfo(1, 1);
            var groupNode = _filesListPreviewModel.RootNode.Children.OfType<NodeBase>().FirstOrDefault();
            var documentNode = groupNode as DocumentNode;
            // When the root holds exactly one node and that node has no file (a group), bookmarks
            // are built from that group's children, so the group itself does not become a
            // top-level bookmark.
            if (groupNode != null && _filesListPreviewModel.RootNode.Children.Count == 1 && documentNode?.FileInfo == null)
            {
                GenerateBookmarks(_editViewModel.BookmarkViewModel.RootNode, groupNode, ref bookmarkPageInfo);
            }
            else
            {
                GenerateBookmarks(_editViewModel.BookmarkViewModel.RootNode, _filesListPreviewModel.RootNode, ref bookmarkPageInfo);
            }

            // Expands each top-level bookmark.
            foreach (var child in _editViewModel.BookmarkViewModel.RootNode.Children)
            {
                child.ShowChildren = true;
            }
        }

        /// <summary>
        /// Walks the file tree depth first and adds one bookmark per node. The ref argument carries
        /// the page of the most recent file, so a node without a file points to the last file seen
        /// before it.
        /// </summary>
        internal void GenerateBookmarks(NodeBase bookmarkNode, NodeBase documentNode, ref IBookmarkPageInfo bookmarkPageInfo)
        {
            foreach (var node in documentNode.Children.OfType<NodeBase>())
            {
                var docNode = node as DocumentNode;
                if (docNode?.FileInfo != null)
                {
                    var page = _editViewModel.EditPagesViewModel.Pages.FirstOrDefault(p => p.FileInfo.Equals(docNode.FileInfo));
                    if (page != null)
                    {
                        bookmarkPageInfo = page;
                    }
                    // The first file under a bookmark sets that bookmark's page. For a group
                    // holding A (pages 1–3) and B (pages 4–5), A gives the group page 1; when B
                    // arrives the group already has a child and keeps page 1.
                    if (bookmarkNode.Children.Count == 0)
                    {
                        ((BookmarkNode)bookmarkNode).PageInfo = bookmarkPageInfo;
                    }
                }

                BookmarkNode bNode;

                // A file with its own bookmarks gets them together with that file's output pages,
                // so inner bookmarks can resolve to pages. Other nodes get a plain bookmark that
                // jumps to the carried page.
                if (docNode != null && docNode.Bookmarks.Any())
                {
                    bNode = new BookmarkNode(docNode.Bookmarks, bookmarkPageInfo, _editViewModel.GoToPage,
                    _editViewModel.EditPagesViewModel.Pages.Where(p => p.FileInfo.Equals(docNode.FileInfo)).Cast<IBookmarkPageInfo>().ToList())
                    {
                        Title = node.Title,
                        ShowChildren = node.ShowChildren
                    };
                }
                else
                {
                    bNode = new BookmarkNode(node.ObjectId, bookmarkPageInfo)
                    {
                        Title = node.Title,
                        ShowChildren = node.ShowChildren,
                        GoToCommand = new DelegateCommand(_editViewModel.GoToPage)
                    };
                }
                bookmarkNode.AddChild(bNode);
                GenerateBookmarks(bNode, node, ref bookmarkPageInfo);
            }
        }


        /// <summary>
        /// Nodes without a FileInfo (groups) pass the last check; a node with a file passes only
        /// once all its pages are rendered.
        /// </summary>
        private bool CanGenerateDocument()
        {
            return _filesListPreviewModel != null && !_filesListPreviewModel.IsLoading && _filesListPreviewModel.AllDocumentNodes.Any()
                   && !_editViewModel.EditPagesViewModel.Pages.Any() &&
                   _filesListPreviewModel.AllDocumentNodes.All(d => (d.FileInfo != null && d.FileInfo.AllPagesRendered) || d.FileInfo == null);
        }

        /// <summary>
        /// Re-evaluates the command whenever the edit page list gains or loses pages.
        /// </summary>
        private void PagesListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GenerateDocumentCommand.RaiseCanExecuteChanged();
        }
    }
}
