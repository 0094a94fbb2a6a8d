/*
 * Wraps one repository object as a node in the task tree and keeps the data it displays in step
 * with the repository. The constructor subscribes to the object's id. Notify reacts to Object
 * notifications for that id, or for any element-book link target, by calling Invalidate.
 * Invalidate reloads children through the sub-task loader while _isLoadingChildren is set, raises
 * SortPropertyChanged and then runs InvalidateView, which rereads the title and user state and
 * rebuilds the tooltip, tags and element-book links. Setting UserState also makes the nearest
 * stage ancestor recount its tasks, and Dispose undoes the subscriptions and disposes the child
 * nodes recursively.
 */
namespace Welletec.Pilot.Client.TasksNext.TaskNode
{
    using global::Welletec.Pilot.Common;
    using global::Welletec.Pilot.Client.Controls;
    using global::Welletec.Pilot.Client.Common;
    using global::Welletec.Pilot.Client.TasksNext.Search;
    using global::Welletec.Pilot.Theme;
    using global::Welletec.Pilot.Theme.Controls;
    using global::Welletec.Pilot.Client.TasksNext.TasksListBase;
    using global::Welletec.Pilot.ClientCore;
    using global::Welletec.Pilot.ClientCore.ObjectCard.UserState;
    using global::Welletec.Pilot.Client.Tools;
    using global::Welletec.Pilot.DataClasses;
    using global::Welletec.Pilot.VisualElements.Controls;
    using Microsoft.Practices.Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Media;
    using global::Welletec.Pilot.ProjectionsRepository;
    using global::Welletec.Pilot.Client.TasksNext.TaskNode.ObjectLoaders;
    using global::Welletec.Pilot.Core;
    using global::Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
    using global::Welletec.Pilot.ClientCore.ObjectCard.ElementBook;

    /// <summary>
    /// The source object may be null, as it is for the root; the constructor then skips the
    /// subscription, but InvalidateView, Notify and NavigationId still read StorageItem without a
    /// null check.
    /// </summary>
    public class NextTaskTreeNode : NextTaskTreeNodeBase, ISubTaskOwner, IObjectsListener, IDispatchingListener, INextTaskTreeNode, INavigationAwareNode<Guid>
    {
        #region Fields

        protected IObject _storageItem;
        private readonly IViewModelContext _viewModelContext;
        private string _title;
        private bool _isSelected;
        private readonly IDialogService _dialogService;
        private IList<UserStateItem> _tags;
        private INUserState _userState;
        protected readonly ISubTasksLoader _subTasksLoader;
        protected readonly ITaskFilterController _filterController;
        protected readonly IProjectionsRepository _repository;
        private ObservableCollection<HorizontalIndent> _horizontalIndents;
        private SuperTooltip _taskTooltip;
        private bool _isRevoked;
        private ObservableCollection<ElementBookLinkItem> _elementBookLinks;
        private NextTaskSearchExpressionContext _searchExpressionContext;
        private readonly ElementBookUtils _elementBookUtils;
        /// <summary>
        /// Passed to tag and element-book link creation; stage nodes always pass false.
        /// </summary>
        protected readonly bool _enablePopupCommands;
        #endregion

        #region Ctor

        public NextTaskTreeNode(IObject source, IViewModelContext viewModelContext, INextTaskDetailsOwner taskDetailsManager,
            ITaskNodeFactory taskNodeFactory, IEnumerable<HorizontalIndent> horizontalIndents, ITaskFilterController filterController, bool enablePopupCommands)
        {
            // viewModelContext is required because the repository, dispatcher and dialog service
            // come from it; the other arguments are not checked, and the root passes null for
            // them.
            if (viewModelContext == null)
            {
                throw new ArgumentNullException("viewModelContext");
            }
            _storageItem = source;
            _enablePopupCommands = enablePopupCommands;
            _subTasksLoader = new SubTasksLoader(this, viewModelContext, taskDetailsManager, taskNodeFactory, filterController);
            TaskDetailsOwner = taskDetailsManager;
            _filterController = filterController;
            _viewModelContext = viewModelContext;
            _repository = _viewModelContext.Context.GetRepository();
            _elementBookUtils = new ElementBookUtils(_repository, _viewModelContext.ConnectionListener, _viewModelContext.DialogService.UiThreadDispatcher);
            _dialogService = _viewModelContext.DialogService;
            if (_storageItem != null) 
            {
                // Matched by the Unsubscribe call in Dispose.
                _repository.Subscribe(new[] {_storageItem.Id}, this);
            }
            // The given indents are copied into a new collection, so the caller's sequence is not
            // shared.
            HorizontalIndents = horizontalIndents == null ? new ObservableCollection<HorizontalIndent>() : new ObservableCollection<HorizontalIndent>(horizontalIndents);
            _elementBookLinks = new ObservableCollection<ElementBookLinkItem>();
        }

        #endregion

        #region Interface implems

        public INextTaskDetailsOwner TaskDetailsOwner { get; }

        public IContextThreadDispatcher Dispatcher => _viewModelContext.DialogService.UiThreadDispatcher;

        public Guid NavigationId => StorageItem.Id;

        public bool IsNavigationTarget => true;
        #endregion

        #region INextTaskTreeNode

        public ImageSource TypeIcon
        {
            get { return TypeIconConverter.Convert(StorageItem.Type, _repository.GetMetadataVersion()); }
        }

        public ImageSource StateIcon
        {
            get { return UserStateIconConverter.Convert(UserState, _repository.GetMetadataVersion()); }
        }

        public ObservableCollection<HorizontalIndent> HorizontalIndents
        {
            get
            {
                return _horizontalIndents;
            }
            set
            {
                // The value is replaced and announced when either value is null or the contents
                // differ; a new instance with equal contents is ignored, so bound views keep the
                // old collection.
                if (value == null || _horizontalIndents == null || !_horizontalIndents.SequenceEqual(value))
                {
                    _horizontalIndents = value;
                    NotifyOfPropertyChange(nameof(HorizontalIndents));
                }
            }
        }

        public override bool HasChildren
        {
            get
            {
                // Reflects the object's own children in the repository rather than the loaded
                // Children collection, so it can be true before any child node exists.
                return _storageItem.Children.Any();
            }
        }

        public INUserState UserState
        {
            get
            {
                return _userState;
            }
            set
            {
                // Stores and notifies on every set, even when the state is the same.
                _userState = value;

                // Invalidate parent for now to refresh data for filters
                ITreeNode parentNode = Parent;
                // Stops at the first NextTaskStageNode ancestor, so stages further up are not
                // recounted; a node with no stage above it triggers no recount.
                while (parentNode != null)
                {
                    var stageNode = parentNode as NextTaskStageNode;
                    if (stageNode != null)
                    {
                        stageNode.InvalidateView();
                        break;
                    }
                    parentNode = parentNode.Parent;
                }

                NotifyOfPropertyChange(nameof(UserState));
                NotifyOfPropertyChange(nameof(StateIcon));
            }
        }

        public SuperTooltip TaskTooltip
        {
            get => _taskTooltip;
            set
            {
                _taskTooltip = value;
                NotifyOfPropertyChange(nameof(TaskTooltip));
            }
        }

        public ObservableCollection<ElementBookLinkItem> ElementBookLinks
        {
            get => _elementBookLinks;
            set
            {
                _elementBookLinks = value;
                NotifyOfPropertyChange(nameof(ElementBookLinks));
            }
        }

        #endregion INextTaskTreeNode

        #region ISubTaskOwner

        public IObject StorageItem
        {
            get => _storageItem;
            protected set
            {
                _storageItem = value;
                NotifyOfPropertyChange(nameof(TypeIcon));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (value != _title)
                {
                    _title = value;
                    NotifyOfPropertyChange(nameof(Title));
                }
            }
        }

        public string TypeName => StorageItem?.Type.Title;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    NotifyOfPropertyChange(nameof(IsSelected));
                }
            }
        }

        public bool IsRevoked
        {
            get => _isRevoked;
            set
            {
                if (value != _isRevoked)
                {
                    _isRevoked = value;
                    NotifyOfPropertyChange(nameof(IsRevoked));
                }
            }
        }

        /// <summary>
        /// False when there is no user state.
        /// </summary>
        public bool IsCompleted => UserState?.IsCompletionState ?? false;

        public IList<UserStateItem> Tags
        {
            get => _tags;
            set
            {
                if (value == null || _tags == null || !_tags.SequenceEqual(value))
                {
                    _tags = value;
                    NotifyOfPropertyChange(nameof(Tags));
                }
            }
        }

        public NextTaskSearchExpressionContext SearchExpressionContext
        {
            get
            {
                // Created on first read and reused after that.
                if (_searchExpressionContext == null)
                {
                    _searchExpressionContext = new NextTaskSearchExpressionContext(_viewModelContext.Context, _dialogService);
                }
                return _searchExpressionContext;
            }
        }

        public virtual bool IsWithVerticalIndent
        {
            // The backing field is declared further down, next to _isLoadingChildren.
            get => _isWithVerticalIndent;
            set
            {
                if (value != _isWithVerticalIndent)
                {
                    _isWithVerticalIndent = value;
                    NotifyOfPropertyChange(nameof(IsWithVerticalIndent));
                }
            }
        }

        #endregion ISubTaskOwner

        #region Methods

        public IEnumerable<HorizontalIndent> GetHorizontalIndents()
        {
            // Returns a snapshot list, so later changes to HorizontalIndents do not affect it.
            return HorizontalIndents.ToList();
        }

        public override string ToString()
        {
            return Title;
        }

        #endregion Methods

        #region IObjectsListener

        public virtual void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Link targets count too, so a change to a linked object refreshes this node;
            // notifications of any other type are ignored, even for this node's own id.
            if (ids.Contains(StorageItem.Id) || ElementBookLinks.Any(l => ids.Contains(l.TargetId)))
            {
                if (notificationType == NotificationType.Object)
                {
                    Invalidate();
                }
            }
        }

        #endregion IObjectsListener

        #region Implementation

        /// <summary>
        /// True by default, so every Invalidate reloads the children; a subclass that clears it
        /// keeps its current child nodes.
        /// </summary>
        protected bool _isLoadingChildren = true;
        protected bool _isWithVerticalIndent;

        /// <summary>
        /// Runs in a fixed order: reload children, announce a possible sort-key change, then
        /// refresh the displayed values.
        /// </summary>
        protected virtual void Invalidate()
        {
            if (_isLoadingChildren)
            {
                ReloadChildren();
            }
            OnSortPropertyChanged();
            InvalidateView();
        }

        #endregion Implementation

        public virtual void ReloadChildren()
        {
            _subTasksLoader.ReloadChildren();
        }

        public virtual void InvalidateView()
        {
            Title = StorageItem.Title;
            // Going through the UserState setter also recounts the nearest stage, so refreshing
            // any task keeps its stage's counts current.
            UserState = StorageItem.GetTaskUserState(_repository);
            // The toolbar and details are refreshed only for the selected node, and only when an
            // owner exists; the root has none.
            if (TaskDetailsOwner != null && IsSelected)
            {
                TaskDetailsOwner.UpdateTaskToolbar();
                TaskDetailsOwner.UpdateTaskDetails();
            }

            if (UserState != null)
            {
                IsRevoked = UserState.IsRevokedState();
                // The header and text strings are interned; the text formats the type name and the
                // state title into NextTaskStateToolTipDescriptionFormat.
                TaskTooltip = new SuperTooltip
                {
                    Header = string.Intern(UserState.Title),
                    Icon = UserStateIconConverter.Convert(UserState, _repository.GetMetadataVersion()),
                    Text = string.Intern(string.Format(global::Welletec.Pilot.Controls.Properties.Resources.NextTaskStateToolTipDescriptionFormat, TypeName, UserState.Title))
                };
            }
            else
            {
                TaskTooltip = null;
            }

            // HasChildren is computed rather than stored, so it is announced on every refresh.
            NotifyOfPropertyChange(nameof(HasChildren));

            // Tags are assigned later on the UI dispatcher, while links are rebuilt synchronously.
            PopulateTags();
            InvalidateElementBookLinks();
        }

        public virtual void Notify()
        {
            // The parameterless form does the same full Invalidate as an object notification.
            Invalidate();
        }

        /// <summary>
        /// Pre-order walk: the action runs on this node, then on each INextTaskTreeNode child's
        /// subtree; children of other types, and everything below them, are skipped.
        /// </summary>
        public void TraverseTaskTreeWithAction(Action<INextTaskTreeNode> action)
        {
            if (Children == null)
            {
                return;
            }
            { action(this); }

            foreach (INextTaskTreeNode item in Children.OfType<INextTaskTreeNode>())
            {
                item.TraverseTaskTreeWithAction(action);
            }
        }

        /// <summary>
        /// Pre-order walk with pruning: when func returns false for a node, none of its descendants
        /// are visited. The stage's visibility toggles rely on this to handle a matched subtree
        /// only once.
        /// </summary>
        public void TraverseTaskTreeWithIfFunc(Func<INextTaskTreeNode, bool> func)
        {
            if (Children == null)
            {
                return;
            }

            if (!func(this))
            {
                return;
            }
            foreach (INextTaskTreeNode item in Children.OfType<INextTaskTreeNode>())
            {
                item.TraverseTaskTreeWithIfFunc(func);
            }
        }

        public INextTaskTreeNode WithVerticalIndent(bool flag)
        {
            IsWithVerticalIndent = flag;
            return this;
        }

        /// <summary>
        /// Includes this node itself and descends only through NextTaskTreeNode children; unlike
        /// the two walks above, it has no Children check.
        /// </summary>
        public void ForEachNodeRecursive(System.Action<NextTaskTreeNode> action)
        {
            action(this);
            foreach (var item in Children.OfType<NextTaskTreeNode>())
            {
                item.ForEachNodeRecursive(action);
            }
        }

        /// <summary>
        /// Drops the subscription on the node's own id and on every link target, then disposes each
        /// INextTaskTreeNode child, which repeats this down the tree; the children stay in
        /// Children.
        /// </summary>
        public virtual void Dispose()
        {
            HorizontalIndents.Clear();
            if (_storageItem != null)
            {
                _repository.Unsubscribe(new[] {_storageItem.Id}, this);
            }
            ClearElementBookLinks();
            if (Children.OfType<INextTaskTreeNode>().Any())
            {
                foreach (INextTaskTreeNode item in Children.OfType<INextTaskTreeNode>())
                {
                    item.Dispose();
                }
            }
        }

        protected void InvalidateElementBookLinks()
        {
            // Unsubscribes from the old link targets before the new links are built.
            ClearElementBookLinks();
            CreateElementBookLinks();
        }

        protected void CustomSearch(ISearchExpression searchExpression)
        {
            _filterController.ShowCustomSearchFilterItem(searchExpression, NavigationType.NavigateDirectly);
        }

        private void SearchByElementBook(object item)
        {
            // The new expression is built on top of the currently selected filter, so the link is
            // combined with whatever search is already active.
            ISearchExpression filter = _filterController.SelectedFilter.SearchExpression;
            var linkItem = item as ElementBookLinkItem;
            ISearchExpression expression = ElementBookUtils.BuildElementBookExpression(linkItem, SearchExpressionContext.InvariantCultureContext, filter);
            CustomSearch(expression);
        }

        private void SearchByTag(object item)
        {
            var userStateItem = item as UserStateItem;
            ISearchExpression filter = _filterController.SelectedFilter.SearchExpression;
            ISearchExpression expression = userStateItem.GetSearchExpression(SearchExpressionContext.InvariantCultureContext, filter);
            CustomSearch(expression);
        }

        private void NavigateToElementBookTarget(object item)
        {
            var linkItem = item as ElementBookLinkItem;
            _viewModelContext.Context.GetNavigationProvider().ShowObject(linkItem.TargetId);
        }

        private void PopulateTags()
        {
            var popupcommands = new List<DelegateCommand<object>>()
            {
                new DelegateCommand<object>(SearchByTag)
                {
                    Caption = global::Welletec.Pilot.Client.Properties.Resources.SearchPopupCommnad,
                    Icon = Icons.Instance.LoupeIcon
                },
            };
            // User states keyed "state" are left out of the tags; the search command, metadata
            // version and _enablePopupCommands are passed to the item factory.
            IList<UserStateItem> tags = StorageItem.UserObjectStates.Where(x => x.Key.Name != "state")
                .CreateUserStateItems(popupcommands, _repository.GetMetadataVersion(), _enablePopupCommands);
            // An empty result clears Tags, so tags removed from the object are no longer shown.
            // Assigned through the UI dispatcher, so the value appears asynchronously after this
            // method returns.
            _dialogService.UiThreadDispatcher.BeginInvoke(() => { Tags = tags; });
        }

        private void CreateElementBookLinks()
        {
            var popupcommands = new List<DelegateCommand<object>>
            {
                new DelegateCommand<object>(SearchByElementBook)
                {
                    Caption = global::Welletec.Pilot.Client.Properties.Resources.SearchPopupCommnad,
                    Icon = Icons.Instance.LoupeIcon
                },
                new DelegateCommand<object>(NavigateToElementBookTarget)
                {
                    Caption = global::Welletec.Pilot.Client.Properties.Resources.GoToExplorerPopupCommnad
                }
            };
            // Passes this node as the listener and fills the existing ElementBookLinks collection.
            _elementBookUtils.CreateElementBookLinks(_storageItem, popupcommands, this, ElementBookLinks, _enablePopupCommands);
        }

        private void ClearElementBookLinks()
        {
            _repository.Unsubscribe(ElementBookLinks.Select(l => l.TargetId), this);
            // Replaces the collection with a new instance instead of clearing it, which raises the
            // ElementBookLinks change for bound views.
            ElementBookLinks = new ObservableCollection<ElementBookLinkItem>();
        }
    }
}
