/*
 * A view model keeps a path panel and a navigation history in step with an IListViewNavigation.
 * Each CurrentParentChanged event records direct moves in NavigationHistory, rebuilds
 * NavigationPanelItems as the chain from the current parent up to, but not including, the root,
 * and re-queries the commands' CanExecute. The commands call IListViewNavigation.NavigateToItem
 * with NavigateDirectly. NavigateTo uses BackNextNavigation, so moves made through it are not
 * recorded again. NavigationNodeItem pairs a node with the selection to restore inside it.
 */
namespace Welletec.Pilot.Client.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows.Input;
	using Microsoft.Practices.Prism.Commands;
	using Welletec.Pilot.Client.Controls.Navigation;
	using Welletec.Pilot.VisualElements.Controls;
	using Welletec.Pilot.VisualElements.Tools;
	using Welletec.Pilot.Client.Properties;

	public class NavigationControlViewModel : PropertyChangedBase, INavigationControl<NavigationNodeItem>
	{
		private readonly NavigationHistory<NavigationNodeItem> _navigationHistory;
		private readonly DelegateCommand _navigateToRootCommand;
		private readonly DelegateCommand _navigateUpCommand;
		private readonly DelegateCommand<NodeViewModel> _navigateToItemCommand;
		private readonly DelegateCommand<NavigationHistoryItem<NavigationNodeItem>> _goToHistoryItemCommand;
		private readonly IListViewNavigation _listViewNavigation;
		private IEnumerable<NodeViewModel> _navigationPanelItems;
		private IEnumerable<NodeViewModel> _hiddenNavigationPanelItems;
		private bool _isSearchHisttoryToggleOn;

		public NavigationControlViewModel(IListViewNavigation listViewNavigation, ObjectsViewModel contextMenuViewModel)
		{
			ContextMenuViewModel = contextMenuViewModel;
			_listViewNavigation = listViewNavigation;

			// The history is handed this view model as its INavigationControl.
			_navigationHistory = new NavigationHistory<NavigationNodeItem>(this);

			_navigateToRootCommand = new DelegateCommand(NavigateToRoot, CanNavigateToRoot)
			{
				Caption = Resources.CommandNavigationHomeCaption,
				Hint = Resources.CommandNavigationHomeCaption
			};
			_navigateToItemCommand = new DelegateCommand<NodeViewModel>(NavigateToItem, CanNavigateToItem);
			_goToHistoryItemCommand = new DelegateCommand<NavigationHistoryItem<NavigationNodeItem>>(GoToHistoryItem);
			_navigateUpCommand = new DelegateCommand(NavigateUp, CanNavigateUp);

			// Subscribing before NavigateToRoot lets any CurrentParentChanged raised by that first
			// navigation reach OnCurrentItemChanged.
			listViewNavigation.CurrentParentChanged += OnCurrentItemChanged;

			NavigateToRoot();
		}

		public void UpdateContextMenuViewModel(ObjectsViewModel newContextMenuModel)
		{
			ContextMenuViewModel = newContextMenuModel;
		}

		public ObjectsViewModel ContextMenuViewModel
		{
			get;
			private set;
		}

		public ICommand NavigationToRootCommand => _navigateToRootCommand;
		public ICommand NavigateUpCommand => _navigateUpCommand;
		public ICommand NavigateToItemCommand => _navigateToItemCommand;
		public ICommand GoToHistoryItemCommand => _goToHistoryItemCommand;
		public NavigationHistory<NavigationNodeItem> NavigationHistory => _navigationHistory;

		public IEnumerable<NodeViewModel> NavigationPanelItems
		{
			get
			{
				return _navigationPanelItems;
			}
			private set
			{
				_navigationPanelItems = value;
				NotifyOfPropertyChange(() => NavigationPanelItems);
			}
		}

		public IEnumerable<NodeViewModel> HiddenNavigationPanelItems
		{
			get
			{
				return _hiddenNavigationPanelItems;
			}
			internal set
			{
				_hiddenNavigationPanelItems = value;
				NotifyOfPropertyChange(() => HiddenNavigationPanelItems);
			}
		}

		public bool IsSearchHisttoryToggleOn
		{
			get { return _isSearchHisttoryToggleOn; }
			set
			{
				_isSearchHisttoryToggleOn = value;
				NotifyOfPropertyChange(() => IsSearchHisttoryToggleOn);
			}
		}

		/// <summary>
		/// With only one entry in the history range there is nothing to switch to, so the toggle
		/// needs at least two.
		/// </summary>
		public bool IsSearchHisttoryToggleEnabled => NavigationHistory.HistoryItemsRange.Count > 1;

		/// <summary>
		/// The three navigation commands depend on CurrentParent, so they are re-queried after
		/// every rebuild. The history command has no CanExecute and is left alone.
		/// </summary>
		public void InvalidateNavigationItems(bool shouldReloadChildren = false)
		{
			NavigationPanelItems = InvalidateNavigationPanelItems(shouldReloadChildren);
			_navigateToItemCommand.RaiseCanExecuteChanged();
			_navigateToRootCommand.RaiseCanExecuteChanged();
			_navigateUpCommand.RaiseCanExecuteChanged();
			NotifyOfPropertyChange(() => IsSearchHisttoryToggleEnabled);
		}

		private void OnCurrentItemChanged(object sender, CurrentParentChangedEventArgs e)
		{
			// Only direct moves between two non-null parents are recorded. Back/next moves and
			// moves from or to null add no entry, but the panel is still rebuilt below.
			if (e.NavigationType != NavigationType.BackNextNavigation && e.OldValue != null && e.NewValue != null)
			{
				var newDesirableItem = new NavigationNodeItem(_listViewNavigation.CurrentParent);

				// Revisiting the node that is already current adds no duplicate entry. Otherwise
				// the entry being left stores the old selection, so returning to it can restore
				// that selection.
				if (!ReferenceEquals(_navigationHistory.Current?.Item.Item, newDesirableItem.Item))
				{
					if (_navigationHistory.Current != null)
						_navigationHistory.Current.Item.Selected = e.OldSelectedItem;
					_navigationHistory.AddChange(newDesirableItem);
				}
			}
			InvalidateNavigationItems();
		}

		private IEnumerable<NodeViewModel> InvalidateNavigationPanelItems(bool shouldReloadChildren)
		{
			// At the root the panel gets null rather than an empty list. A null CurrentParent
			// falls through and yields an empty collection.
			if (_listViewNavigation.CurrentParent != null && _listViewNavigation.CurrentParent.IsRoot)
				return null;

			return BuildPathToTreeRoot(_listViewNavigation.CurrentParent, shouldReloadChildren);
		}

		private void GoToHistoryItem(NavigationHistoryItem<NavigationNodeItem> item)
		{
			IsSearchHisttoryToggleOn = false;
			NavigationHistory.GoToCommand.Execute(item.Id);
		}

		/// <summary>
		/// Walks VisualParent links from the current node, collecting nodes current-first and
		/// stopping at the root. Example: C under B under root A gives [C, B]. With
		/// shouldReloadChildren set, ReloadChildren runs on each parent stepped to, which here
		/// means B and then A.
		/// </summary>
		private IEnumerable<NodeViewModel> BuildPathToTreeRoot(NodeViewModel child, bool shouldReloadChildren)
		{
			var result = new ObservableCollection<NodeViewModel>();
			while (child != null && !child.IsRoot)
			{
				result.Add(child);
				//for proper loading children(focused object and his parients)
				child = child.VisualParent; 
				if(shouldReloadChildren)
					child.ReloadChildren();
			}
			return result;
		}

		/// <summary>
		/// Passes no selection, so nothing is preselected at the root.
		/// </summary>
		public void NavigateToRoot()
		{			
			_listViewNavigation.NavigateToItem(_listViewNavigation.RootItem, null, NavigationType.NavigateDirectly);
		}

		private bool CanNavigateToRoot()
		{
			return	_listViewNavigation.CanChangeParent() &&
					_listViewNavigation.RootItem != null &&
					_listViewNavigation.CurrentParent != null &&
					!_listViewNavigation.CurrentParent.IsRoot;
		}

		public void NavigateUp()
		{
			// CanNavigateUp has already checked that CurrentParent and its VisualParent are
			// non-null. The current selection is passed along with the parent.
			var item = _listViewNavigation.CurrentParent.VisualParent;
			_listViewNavigation.NavigateToItem(item, _listViewNavigation.SelectedItem, NavigationType.NavigateDirectly);
		}

		private bool CanNavigateUp()
		{
			return	_listViewNavigation.CanChangeParent() &&
					_listViewNavigation.CurrentParent != null &&
					_listViewNavigation.CurrentParent.VisualParent != null;
		}

		private void NavigateToItem(NodeViewModel item)
		{
			// CanChangeParent is checked again because Execute can be called without a prior
			// CanExecute.
			if (_listViewNavigation.CanChangeParent())
				_listViewNavigation.NavigateToItem(item, null, NavigationType.NavigateDirectly);
		}

		private bool CanNavigateToItem(NodeViewModel item)
		{
			return _listViewNavigation.CanNavigateToItem(item);
		}

		public void Clear()
		{
			_navigationHistory.Clear();
		}

		public bool CanChangeParent()
		{
			return _listViewNavigation.CanChangeParent();
		}

		/// <summary>
		/// BackNextNavigation keeps OnCurrentItemChanged from adding a new entry for this move. The
		/// stored Selected is passed so the earlier selection comes back.
		/// </summary>
		public void NavigateTo(NavigationNodeItem item)
		{
			if (_listViewNavigation.CanChangeParent())
				_listViewNavigation.NavigateToItem(item.Item, item.Selected, NavigationType.BackNextNavigation);
		}
	}

	/// <summary>
	/// A history entry pairs a visited node with the selection inside it. Selected stays settable
	/// because it is filled in when that node is left.
	/// </summary>
	public class NavigationNodeItem
	{
		public NodeViewModel Item { get; }
		public INodeViewModel Selected { get; set; }

		public NavigationNodeItem(NodeViewModel parent, INodeViewModel selected)
		{
			Item = parent;
			Selected = selected;
		}

		/// <summary>
		/// Leaves Selected null until the node is left.
		/// </summary>
		public NavigationNodeItem(NodeViewModel parent)
		{
			Item = parent;
		}
	}

	/// <summary>
	/// Event data that carries one history item, set once in the constructor.
	/// </summary>
	public class RequestLoadStateEventArgs<THistoryItem> : EventArgs
	{
		public THistoryItem HistoryItem { get; private set; }

		public RequestLoadStateEventArgs(THistoryItem historyItem)
		{
			HistoryItem = historyItem;
		}
	}
}
