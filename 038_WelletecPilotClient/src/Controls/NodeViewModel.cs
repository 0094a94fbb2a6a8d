/*
 * Abstract base for the view models of nodes in an object tree. It keeps the shared services from
 * the view-model context and the check, highlight, cut and loading flags, and it creates a
 * behavior object for itself. Children load lazily: setting ShowChildren runs
 * OnShowChildrenChanged, which calls the subclass's ReloadChildren. A notification message clears
 * itself after one second through a DispatcherTimer. Navigation paths come from walking up the
 * VisualParent chain, and two nodes are equal only when their NavigationId and their whole
 * ancestor chains of ids match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Services;
using Welletec.Pilot.Common;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PluginObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Controls
{
    [DebuggerDisplay("Title : {Title}")]
    public abstract class NodeViewModel : PropertyChangedBase, INodeViewModel, ITreeNode, INotifySortPropertyChanged
    {
        /// <summary>
        /// Stores the handlers added through the SortPropertyChanged accessors.
        /// RaiseSortPropertyChanged and InvalidateProperties fire them.
        /// </summary>
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _sortPropertyChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        /// <summary>
        /// Created on the first non-null NotificationMessage and reused after that. DispatcherTimer
        /// binds to the dispatcher of the thread that creates it.
        /// </summary>
        private DispatcherTimer _notificationMessageTimer;

        protected readonly IViewModelContext _viewModelContext;
        protected readonly INodeViewModelFactory _nodeFactory;
        protected readonly IContextWrapper _contextWrapper;
        protected readonly IDialogService _dialogService;
        protected readonly INodeViewModelBehaviorFactory _behaviorFactory;
        protected readonly ObjectsViewProperties _viewProperties;
        protected readonly INodeViewModelBehavior _behavior;
        /// <summary>
        /// Runs LoadMoreObjects and is enabled by CanLoadMoreObjects. The base
        /// LoadMoreObjectsCommand property returns null, so a subclass must return this field to
        /// expose it.
        /// </summary>
        protected readonly DelegateCommand _loadMoreObjectsCommand;

        /// <summary>
        /// May stay null. ObjectsViewNavigationProvider then falls back to the nearest ancestor
        /// that has one.
        /// </summary>
        protected IObjectsViewNavigationProvider _navigationProvider;

        private bool _isChecked;
        private bool _isHighlighted;
        private bool _isCut;
        private bool _isLoading;
        private bool _canLoadMoreObjects;
        private bool _showChildren;
        private string _notificationMessage;
        private NodeViewModel _vp;

        public abstract string Title { get; }

        public abstract bool CanIncludeChildObjects { get; }

        public abstract bool HasChildren { get; }

        public abstract ITreeNodesCollection<NodeViewModel> Children { get; }

        public abstract void ReloadChildren();

        public abstract Guid NavigationId { get; }

        public virtual bool CanBeChecked { get { return false; } }

        public abstract ImageSource Icon { get; set; }

        public virtual string Version { get { return string.Empty; } }

        /// <summary>
        /// Worked out on every read by a repository lookup and a walk up the object's parents, so
        /// repeated reads repeat that work.
        /// </summary>
        public string ObjectPath { get { return GetObjectPath(); } }

        public virtual bool ShowExpander { get { return true; } }

        public virtual bool IsNavigationTarget { get { return true; } }

        public virtual bool IsSubscribed { get { return false; } }

        public virtual ICommand LoadMoreObjectsCommand { get { return null; } }

        public virtual IDropTarget DropTarget { get { return null; } }

        public bool ShowChildren
        {
            get { return _showChildren; }
            set
            {
                // Assigning the current value returns early, so OnShowChildrenChanged runs only on
                // a real expand or collapse.
                if (_showChildren == value)
                {
                    return;
                }
                _showChildren = value;
                NotifyOfPropertyChange(nameof(ShowChildren));
                OnShowChildrenChanged();
            }
        }

        /// <summary>
        /// Raised by OnChildrenLoaded with the list of children that were just loaded.
        /// </summary>
        public event Action<IList<NodeViewModel>> ChildrenLoadedEvent;

        /// <summary>
        /// Throws ArgumentNullException if any of the four arguments is null. The behavior is
        /// created last and receives this node before any subclass constructor has run.
        /// </summary>
        protected NodeViewModel(
            IViewModelContext viewModelContext,
            INodeViewModelFactory nodeFactory,
            INodeViewModelBehaviorFactory behaviorFactory,
            ObjectsViewProperties viewProperties)
        {
            if (viewModelContext == null)
            {
                throw new ArgumentNullException(nameof(viewModelContext));
            }
            if (nodeFactory == null)
            {
                throw new ArgumentNullException(nameof(nodeFactory));
            }
            if (viewProperties == null)
            {
                throw new ArgumentNullException(nameof(viewProperties));
            }
            if (behaviorFactory == null)
            {
                throw new ArgumentNullException(nameof(behaviorFactory));
            }

            _viewModelContext = viewModelContext;
            _nodeFactory = nodeFactory;
            _contextWrapper = viewModelContext.Context;
            _dialogService = viewModelContext.DialogService;
            _viewProperties = viewProperties;
            _behaviorFactory = behaviorFactory;
            _behavior = behaviorFactory.Create(this);
            _loadMoreObjectsCommand = new DelegateCommand(LoadMoreObjects, () => CanLoadMoreObjects);
        }

        /// <summary>
        /// On expand, IsLoading is set only when the node reports children but its collection is
        /// still empty, so a reload of children that are already shown does not flag loading.
        /// ReloadChildren is called either way. On collapse, clearing the message also stops its
        /// timer.
        /// </summary>
        protected virtual void OnShowChildrenChanged()
        {
            if (ShowChildren)
            {
                if (HasChildren && Children.Any() == false)
                {
                    IsLoading = true;
                }
                ReloadChildren();
            }
            else
            {
                NotificationMessage = null;
                IsLoading = false;
            }
        }

        protected virtual void OnChildrenLoaded(IList<NodeViewModel> loaded)
        {
            if (ChildrenLoadedEvent != null)
            {
                ChildrenLoadedEvent(loaded);
            }
        }

        public string NotificationMessage
        {
            get
            {
                return _notificationMessage;
            }
            set
            {
                // An equal value returns early, so the timer is neither restarted nor stopped.
                if (_notificationMessage == value)
                {
                    return;
                }
                _notificationMessage = value;
                NotifyOfPropertyChange(nameof(NotificationMessage));

                if (_notificationMessage != null)
                {
                    if (_notificationMessageTimer == null)
                    {
                        _notificationMessageTimer = CreateNotificationMessageTimer();
                    }
                    _notificationMessageTimer.Start();
                }
                else
                {
                    if (_notificationMessageTimer != null)
                    {
                        _notificationMessageTimer.Stop();
                    }
                }
            }
        }

        public bool IsVisible
        {
            get { return GetIsVisible(); }
            // Visibility is computed by GetIsVisible. Any assignment throws.
            set { throw new NotSupportedException(); }
        }

        public virtual bool IsCopy(ITreeNode node)
        {
            // A NodeViewModel argument goes through the Equals override, so a copy means the same
            // id and the same ancestor path. A null node throws.
            return node.Equals(this);
        }

        protected virtual bool GetIsVisible()
        {
            return true;
        }

        public virtual bool IsRoot
        {
            get { return false; }
        }

        public virtual NodeViewModel VisualParent
        {
            get
            {
                return _vp;
            }
            set
            {
                _vp = value;
            }
        }

        ITreeNode ITreeNode.Parent
        {
            get { return VisualParent; }
            // The cast throws InvalidCastException for an ITreeNode that is not a NodeViewModel.
            // Null passes through.
            set { VisualParent = (NodeViewModel)value; }
        }

        ITreeNodesCollection<ITreeNode> ITreeNode.Children
        {
            get { return Children; }
        }

        public event EventHandler SortPropertyChanged
        {
            add
            {
                _sortPropertyChangedEvent.Add(value);
            }
            remove
            {
                _sortPropertyChangedEvent.Remove(value);
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            // Unlike ShowChildren, this setter and the similar ones below raise a change
            // notification on every assignment, even when the value is the same.
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                _isHighlighted = value;
                NotifyOfPropertyChange(nameof(IsHighlighted));
            }
        }

        public virtual bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        /// <summary>
        /// A plain auto-property that raises no change notification.
        /// </summary>
        public bool IsAllChildrenSelected { get; set; }

        public bool CanLoadMoreObjects
        {
            get { return _canLoadMoreObjects; }
            set
            {
                _canLoadMoreObjects = value;
                NotifyOfPropertyChange(nameof(CanLoadMoreObjects));
            }
        }

        public bool IsCut
        {
            get { return _isCut; }
            set
            {
                _isCut = value;
                NotifyOfPropertyChange(nameof(IsCut));
            }
        }

        public virtual bool ChildrenSupportNavigate
        {
            get { return false; }
        }

        public IObjectsViewNavigationProvider ObjectsViewNavigationProvider
        {
            // Walks up VisualParent until a node has its own provider, and returns null if none
            // does.
            get { return _navigationProvider ?? (VisualParent != null ? VisualParent.ObjectsViewNavigationProvider : null); }
        }

        protected void Search(ISearchExpression expression, bool executeSearch = true)
        {
            // Appends a WhitespaceToken unless the last token is already one. An empty token list
            // also gets one. The search is silently skipped when no provider is found.
            if (!(expression.Tokens.LastOrDefault() is WhitespaceToken))
            {
                expression.AddToken(new WhitespaceToken());
            }
            if (ObjectsViewNavigationProvider != null)
            {
                ObjectsViewNavigationProvider.Search(expression, executeSearch);
            }
        }

        /// <summary>
        /// This node is pushed first and the root last, so popping gives root first. Example: root
        /// R, then A, then this node C gives R, A, C.
        /// </summary>
        public Stack<Guid> GetNavigationPath()
        {
            var result = new Stack<Guid>();
            var node = this;

            while (node != null)
            {
                result.Push(node.NavigationId);
                node = node.VisualParent;
            }

            return result;
        }

        public string GetNavigationStringPath()
        {
            string result = string.Empty;
            NodeViewModel node = this;

            while (node != null)
            {
                // Builds "Root\A\C\" with a trailing separator, prepending one title per ancestor.
                result = node.Title + Path.DirectorySeparatorChar + result;
                node = node.VisualParent;
            }

            int firstIndex = result.IndexOf(Path.DirectorySeparatorChar);
            int length = result.Length - firstIndex - 1;

            // Drops the root title and the trailing separator. For "R\A\C\", firstIndex is 1 and
            // length is 6 - 1 - 1 = 4, giving "\A\C". A lone node "C\" gives "". An empty root
            // title puts the first separator at index 0, which returns "".
            if (firstIndex <= 0) return string.Empty;
            return result.Substring(firstIndex, length);
        }

        private string GetObjectPath()
        {
            // Returns null for root nodes. Otherwise the path follows the repository's parent
            // chain, not the visual tree.
            if (IsRoot || NavigationId == DObject.RootId)
            {
                return null;
            }

            string result = string.Empty;
            var obj = _contextWrapper.GetRepository().GetObject(NavigationId);

            while (obj != null)
            {
                result = obj.Title + Path.DirectorySeparatorChar + result;
                obj = obj.Parent;
            }

            // Trimmed the same way as GetNavigationStringPath. If the repository returns no
            // object, result stays empty, IndexOf gives -1 and the method returns "".
            int firstIndex = result.IndexOf(Path.DirectorySeparatorChar);
            int length = result.Length - firstIndex - 1;

            if (firstIndex <= 0) return string.Empty;
            return result.Substring(firstIndex, length);
        }

        /// <summary>
        /// Has an event-handler signature so it can be subscribed directly. It ignores its
        /// arguments and raises with this node and EventArgs.Empty.
        /// </summary>
        protected void RaiseSortPropertyChanged(object sender, EventArgs args)
        {
            _sortPropertyChangedEvent.Raise(this, EventArgs.Empty);
        }

        protected virtual void InvalidateProperties()
        {
            // Caches are cleared before the notification so that bindings re-reading the
            // properties get fresh values. Listeners for sorting are told last.
            ClearCachedProperties();
            NotifyOfAllPropertiesChanged();
            RaiseSortPropertyChanged(this, EventArgs.Empty);
        }

        protected virtual NodeViewModel CreateNode(IObject obj)
        {
            // Passes this node's factories and view properties on, so created nodes share the same
            // setup.
            return _nodeFactory.Create(obj, _viewModelContext, _nodeFactory, _behaviorFactory, _viewProperties);
        }

        protected virtual void LoadMoreObjects()
        {
            
        }

        protected virtual void ClearCachedProperties()
        {
        }

        public override string ToString()
        {
            return Title;
        }

        public override bool Equals(object obj)
        {
            // The same object shown under different parents is not equal, because the whole
            // ancestor id path must match. GetHashCode uses only NavigationId, which equal nodes
            // share.
            var another = obj as NodeViewModel;
            if (another == null)
            {
                return false;
            }
            if (NavigationId != another.NavigationId)
            {
                return false;
            }

            return GetNavigationPath().SequenceEqual(another.GetNavigationPath());
        }

        private DispatcherTimer CreateNotificationMessageTimer()
        {
            var timer = new DispatcherTimer
                           {
                               Interval = new TimeSpan(0, 0, 0, 1)
                           };
            // Each tick stops the timer so that it fires once per message. Clearing the message
            // then calls Stop again without effect, and the behavior is notified after that.
            timer.Tick += (s, a) =>
                              {
                                  timer.Stop();
                                  NotificationMessage = null;
                                  if (_behavior != null)
                                  {
                                      _behavior.OnNotificationMessageTimerTick();
                                  }
                              };
            return timer;
        }

        public override int GetHashCode()
        {
            return NavigationId.GetHashCode();
        }
    }
}
