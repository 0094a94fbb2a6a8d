/*
 * Shows a tree of ITreeNode objects as a flat ListView. TreeNodesCollection goes through a
 * TreeViewToListPresenterConverter, and its result becomes ItemsSource. That same converter holds
 * the group descriptions and the Presenter used for filtering and expanding. Setting FilterString
 * or FilterRule calls UpdateFilter, which applies or resets the presenter filter and recomputes
 * IsFiltrationResultEmpty; FilterString also refreshes SearchWords. Keyboard handling,
 * double-click and the check command change ShowChildren and IsChecked on nodes and raise the
 * control's events. Ctrl+double-click stores a node and clears the filter, and a scroll handler
 * that runs once then selects that node after the list has rescrolled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls
{
    public class TreeView : ListView
    {
        /// <summary>
        /// Each time a new value is set, the converter rebuilds ItemsSource, the current filter is
        /// applied again to the new presenter, and the weak Reset listener moves from the old
        /// collection to the new one.
        /// </summary>
        public static readonly DependencyProperty TreeNodesCollectionProperty = DependencyProperty.Register("TreeNodesCollection",
            typeof(ITreeNodesCollection<ITreeNode>), typeof(TreeView),
            new PropertyMetadata(null, OnTreeNodesCollectionPropertyChanged));

        /// <summary>
        /// The change callback runs only when a value is assigned, not for this metadata default.
        /// So descriptions reach the presenter, and a listener is attached, only for a collection
        /// that is set explicitly.
        /// </summary>
        public static readonly DependencyProperty GroupDescriptionsCollectionProperty = DependencyProperty.Register("GroupDescriptionsCollection",
            typeof(ObservableCollection<PropertyGroupDescription>), typeof(TreeView),
            new PropertyMetadata(new ObservableCollection<PropertyGroupDescription>(),
                                 OnGroupDescriptionsPropertyChanged));
        /// <summary>
        /// ItemsSource, grouping, filtering and ExpandNodes all go through this one converter
        /// instance, so the presenter they reach is the same object.
        /// </summary>
        readonly TreeViewToListPresenterConverter _treeViewToListPresenter = new TreeViewToListPresenterConverter();

        public TreeView()
        {
            // Row selection is always Extended. AllowMultiSelect does not change it and only
            // limits how many nodes may be checked at once in ToggleItemCheck.
            SelectionMode = SelectionMode.Extended;

            // The handlers stay private. They are exposed only through the read-only
            // ItemDoubleClickCommand and ToggleItemCheckCommand properties.
            _itemDoubleClickCommand = new ActionCommand(OnItemDoubleClick);
            _toggleItemCheckCommand = new ActionCommand(ToggleItemCheck);

            // Ctrl+F3 calls FilterNext(true), which only moves focus to the filter box. This
            // command has no public property, so the key binding is the only way to reach it.
            _filterCommand = new ActionCommand(p => FilterNext(true));
            InputBindings.Add(new KeyBinding()
            {
                Command = _filterCommand,
                Key = Key.F3,
                Modifiers = ModifierKeys.Control
            });

            // Plain F3 jumps to the next node that matches the filter after the current selection,
            // wrapping back to the first match.
            _filterNextCommand = new ActionCommand(p => FilterNext());
            InputBindings.Add(new KeyBinding()
            {
                Command = FilterNextCommand,
                Key = Key.F3,
            });

            // Weak listeners let a node collection or a group-description collection that outlives
            // the control avoid keeping it alive through its CollectionChanged subscription.
            _collectionChangedWeakEventListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(SelectedItemsCollectionChanged);
            _groupDescriptionsCollectionChangedWeakEventListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(OnGroupDescriptionsCollectionChanged);
        }

        static TreeView()
        {
            // Makes the theme's style for TreeView apply instead of the inherited ListView style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeView), new FrameworkPropertyMetadata(typeof(TreeView)));
        }

        public ITreeNodesCollection<ITreeNode> TreeNodesCollection
        {
            get { return (ITreeNodesCollection<ITreeNode>)GetValue(TreeNodesCollectionProperty); }
            set { SetValue(TreeNodesCollectionProperty, value); }
        }

        public ObservableCollection<PropertyGroupDescription> GroupDescriptionsCollection
        {
            get { return (ObservableCollection<PropertyGroupDescription>)GetValue(GroupDescriptionsCollectionProperty); }
            set { SetValue(GroupDescriptionsCollectionProperty, value); }
        }

        /// <summary>
        /// The order matters: ItemsSource must point at the new presenter before UpdateFilter runs,
        /// because UpdateFilter filters through the converter's Presenter.
        /// </summary>
        static void OnTreeNodesCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (TreeView)d;
            @this.ItemsSource = @this._treeViewToListPresenter.Convert(e.NewValue);

            @this.UpdateFilter();

            var oldValue = e.OldValue as INotifyCollectionChanged;
            if (oldValue != null)
            {
                CollectionChangedEventManager.RemoveListener(oldValue, @this._collectionChangedWeakEventListener);
            }

            var newValue = e.NewValue as INotifyCollectionChanged;
            if (newValue != null)
            {
                CollectionChangedEventManager.AddListener(newValue, @this._collectionChangedWeakEventListener);
            }
        }

        /// <summary>
        /// The new collection's items are passed to the presenter, and the weak listener moves so
        /// that later edits to that collection also reach the presenter.
        /// </summary>
        static void OnGroupDescriptionsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (TreeView)d;
            @this._treeViewToListPresenter.AddGroupDescriptions(e.NewValue);

            var oldValue = e.OldValue as ObservableCollection<PropertyGroupDescription>;
            if (oldValue != null)
            {
                CollectionChangedEventManager.RemoveListener(oldValue, @this._groupDescriptionsCollectionChangedWeakEventListener);
            }

            var newValue = e.NewValue as ObservableCollection<PropertyGroupDescription>;
            if (newValue != null)
            {
                CollectionChangedEventManager.AddListener(newValue, @this._groupDescriptionsCollectionChangedWeakEventListener);
            }
        }

        /// <summary>
        /// Any event that carries NewItems (Add, Replace, Move) passes just those descriptions to
        /// AddGroupDescriptions. Remove and Reset carry no NewItems and clear every group
        /// description in the presenter.
        /// </summary>
        void OnGroupDescriptionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var newItems = e.NewItems;
            if (newItems != null)
            {
                var list = new List<PropertyGroupDescription>();
                foreach (PropertyGroupDescription prop in newItems)
                {
                    list.Add(prop);
                }
                _treeViewToListPresenter.AddGroupDescriptions(list);
            }
            else
            {
                _treeViewToListPresenter.ClearGroupDescriptions();
            }
        }

        /// <summary>
        /// When false, checking a node first unchecks every other checked node anywhere in the
        /// tree, raising CheckedNodesChanged for each one.
        /// </summary>
        public static readonly DependencyProperty AllowMultiSelectProperty = DependencyProperty.Register("AllowMultiSelect",
            typeof(bool), typeof(TreeView),
            new PropertyMetadata(true));

        public bool AllowMultiSelect
        {
            get { return (bool)GetValue(AllowMultiSelectProperty); }
            set { SetValue(AllowMultiSelectProperty, value); }
        }

        public static readonly DependencyProperty AllowCheckingProperty = DependencyProperty.Register("AllowChecking",
            typeof(bool), typeof(TreeView),
            new PropertyMetadata(false));

        public bool AllowChecking
        {
            get { return (bool)GetValue(AllowCheckingProperty); }
            set { SetValue(AllowCheckingProperty, value); }
        }

        /// <summary>
        /// When true, a double-click toggles the node's checked state after any expand or collapse.
        /// The toggle still follows CanBeChecked and AllowMultiSelect.
        /// </summary>
        public static readonly DependencyProperty ChangeItemCheckedStateOnDoubleClickProperty = DependencyProperty.Register("ChangeItemCheckedStateOnDoubleClick",
            typeof(bool), typeof(TreeView),
            new PropertyMetadata(true));

        public bool ChangeItemCheckedStateOnDoubleClick
        {
            get { return (bool)GetValue(ChangeItemCheckedStateOnDoubleClickProperty); }
            set { SetValue(ChangeItemCheckedStateOnDoubleClickProperty, value); }
        }

        public static readonly DependencyProperty ShowSelectedItemsCounterProperty = DependencyProperty.Register("ShowSelectedItemsCounter",
            typeof(bool), typeof(TreeView),
            new FrameworkPropertyMetadata(true));

        public bool ShowSelectedItemsCounter
        {
            get { return (bool)GetValue(ShowSelectedItemsCounterProperty); }
            set { SetValue(ShowSelectedItemsCounterProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemsCounterVisibilityProperty = DependencyProperty.Register("SelectedItemsCounterVisibility",
            typeof(Visibility), typeof(TreeView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility SelectedItemsCounterVisibility
        {
            get { return (Visibility)GetValue(SelectedItemsCounterVisibilityProperty); }
            set { SetValue(SelectedItemsCounterVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ProgressVisibilityProperty = DependencyProperty.Register("ProgressVisibility",
            typeof(Visibility), typeof(TreeView),
            new PropertyMetadata(Visibility.Collapsed));

        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }

        public static readonly DependencyProperty DisabledExpanderVisibilityProperty = DependencyProperty.Register("DisabledExpanderVisibility",
            typeof(Visibility), typeof(TreeView),
            new PropertyMetadata(Visibility.Hidden));

        public Visibility DisabledExpanderVisibility
        {
            get { return (Visibility)GetValue(DisabledExpanderVisibilityProperty); }
            set { SetValue(DisabledExpanderVisibilityProperty, value); }
        }

        public static readonly DependencyProperty EmptyTreeNodesCountProperty = DependencyProperty.Register("EmptyTreeNodesCount",
            typeof(int), typeof(TreeView), 
            new PropertyMetadata(0));

        public int EmptyTreeNodesCount
        {
            get { return (int)GetValue(EmptyTreeNodesCountProperty); }
            set { SetValue(EmptyTreeNodesCountProperty, value); }
        }

        /// <summary>
        /// Registered with Inherits, so a value set on one element flows down to all its
        /// descendants in the element tree unless they set their own.
        /// </summary>
        public static readonly DependencyProperty ItemExpanderIsMouseOverSourceProperty =
            DependencyProperty.RegisterAttached("ItemExpanderIsMouseOverSource", 
            typeof(FrameworkElement), typeof(TreeView),
            new FrameworkPropertyMetadata(null) { Inherits = true });

        public static void SetItemExpanderIsMouseOverSource(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(ItemExpanderIsMouseOverSourceProperty, value);
        }
        public static FrameworkElement GetItemExpanderIsMouseOverSource(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(ItemExpanderIsMouseOverSourceProperty);
        }

        /// <summary>
        /// OnPreviewKeyDown reads this from the TreeView itself. While it is true, every keyboard
        /// shortcut in that method is skipped.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.RegisterAttached("IsInEditMode", typeof(bool), typeof(TreeView),
                                     new PropertyMetadata(false));

        public static void SetIsInEditMode(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInEditModeProperty, value);
        }

        public static bool GetIsInEditMode(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInEditModeProperty);
        }

        public Style TreeItemCheckBoxStyle
        {
            get { return (Style)GetValue(TreeItemCheckBoxStyleProperty); }
            set { SetValue(TreeItemCheckBoxStyleProperty, value); }
        }

        public Style TreeItemExpanderButtonStyle
        {
            get { return (Style)GetValue(TreeItemExpanderButtonStyleProperty); }
            set { SetValue(TreeItemExpanderButtonStyleProperty, value); }
        }

        public Style FilterEditStyle
        {
            get { return (Style)GetValue(FilterEditStyleProperty); }
            set { SetValue(FilterEditStyleProperty, value); }
        }

        public string FilterString
        {
            get { return (string)GetValue(FilterStringProperty); }
            set { SetValue(FilterStringProperty, value); }
        }

        /// <summary>
        /// Filtering runs only when both this rule and TreeNodesCollection are non-null. Otherwise
        /// the presenter's filter is left as it was.
        /// </summary>
        public IFilterRule FilterRule
        {
            get { return (IFilterRule)GetValue(FilterRuleProperty); }
            set { SetValue(FilterRuleProperty, value); }
        }

        /// <summary>
        /// True, the default, wraps the filter string in FilterRuleAllWords before matching. False
        /// passes the whole string to FilterRule.Matches.
        /// </summary>
        public bool SplitByWordsForFilterRule
        {
            get { return (bool)GetValue(SplitByWordsForFilterRuleProperty); }
            set { SetValue(SplitByWordsForFilterRuleProperty, value); }
        }
        
        public static readonly DependencyProperty TreeItemCheckBoxStyleProperty = DependencyProperty.Register("TreeItemCheckBoxStyle",
            typeof(Style), typeof(TreeView), 
            new PropertyMetadata(null));

        public static readonly DependencyProperty TreeItemExpanderButtonStyleProperty = DependencyProperty.Register("TreeItemExpanderButtonStyle",
            typeof(Style), typeof(TreeView), 
            new PropertyMetadata(null));

        public static readonly DependencyProperty FilterEditStyleProperty = DependencyProperty.Register("FilterEditStyle",
            typeof(Style), typeof(TreeView), 
            new PropertyMetadata(null));

        public static readonly DependencyProperty FilterRuleProperty = DependencyProperty.Register("FilterRule",
            typeof(IFilterRule), typeof(TreeView),
            new PropertyMetadata(null, OnFilterRuleChanged));

        public static readonly DependencyProperty SplitByWordsForFilterRuleProperty = DependencyProperty.Register("SplitByWordsForFilterRule",
            typeof(bool), typeof(TreeView),
            new PropertyMetadata(true));

        public static readonly DependencyProperty FilterStringProperty = DependencyProperty.Register("FilterString",
            typeof(string), typeof(TreeView),
            new PropertyMetadata(null, OnFilterStringChanged));

        /// <summary>
        /// Only UpdateFilter writes this value, through the key, each time the filter is
        /// recomputed.
        /// </summary>
        static readonly DependencyPropertyKey IsFiltrationResultEmptyPropertyKey =
            DependencyProperty.RegisterReadOnly("IsFiltrationResultEmpty",
                                                typeof(bool),
                                                typeof(TreeView),
                                                new PropertyMetadata(false));
        public static readonly DependencyProperty IsFiltrationResultEmptyProperty =
            IsFiltrationResultEmptyPropertyKey.DependencyProperty;

        /// <summary>
        /// SearchWords is FilterString split on spaces with empty parts dropped. For example "ab
        /// cd" gives "ab" and "cd", and a null FilterString gives null.
        /// </summary>
        static readonly DependencyPropertyKey SearchWordsPropertyKey =
            DependencyProperty.RegisterReadOnly("SearchWords", 
                typeof(IEnumerable<string>), typeof(TreeView), 
                new PropertyMetadata(null));

        public IEnumerable<string> SearchWords
        {
            get { return (IEnumerable<string>)GetValue(SearchWordsProperty); }
            protected set { SetValue(SearchWordsPropertyKey, value); }
        }

        public static readonly DependencyProperty SearchWordsProperty = SearchWordsPropertyKey.DependencyProperty;

        public bool IsFiltrationResultEmpty
        {
            get { return (bool)GetValue(IsFiltrationResultEmptyProperty); }
            protected set { SetValue(IsFiltrationResultEmptyPropertyKey, value); }
        }

        /// <summary>
        /// Raised once for each node whose IsChecked changes, including nodes unchecked
        /// automatically when AllowMultiSelect is false.
        /// </summary>
        public event EventHandler<TreeNodeEventArgs> CheckedNodesChanged;
        public event EventHandler<TreeNodeEventArgs> ItemDoubleClick;
        public event EventHandler<TreeNodeEventArgs> SelectedNodeClicked;
        /// <summary>
        /// Forwarded from the template's PART_ScrollViewer. ListViewScrollChanged also subscribes
        /// to it to restore a selection after the filter is cleared.
        /// </summary>
        public event ScrollChangedEventHandler ScrollChanged;

        readonly ActionCommand _itemDoubleClickCommand;
        readonly ActionCommand _toggleItemCheckCommand;
        readonly ActionCommand _filterCommand;
        readonly ActionCommand _filterNextCommand;
        
        /// <summary>
        /// Set by Ctrl+double-click. It is held until the first scroll after the filter becomes
        /// empty, then selected and set back to null in ListViewScrollChanged.
        /// </summary>
        ITreeNode _nodeToSelectWhenFilterIsEmpty;

        readonly WeakEventListener<NotifyCollectionChangedEventArgs> _collectionChangedWeakEventListener;
        readonly WeakEventListener<NotifyCollectionChangedEventArgs> _groupDescriptionsCollectionChangedWeakEventListener;

        /// <summary>
        /// Only a Reset of the node collection clears the presenter. Add, Remove and other actions
        /// are ignored here.
        /// </summary>
        void SelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _treeViewToListPresenter.Clear();
            }
        }

        /// <summary>
        /// The filter is reapplied before SearchWords is recomputed. Both depend only on the new
        /// FilterString value.
        /// </summary>
        static void OnFilterStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeView = (TreeView)d;
            treeView.UpdateFilter();
            treeView.InvalidateSearchWords();
        }

        /// <summary>
        /// Changing the rule does not touch SearchWords, because those words depend only on the
        /// string.
        /// </summary>
        static void OnFilterRuleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var treeView = (TreeView)d;
            treeView.UpdateFilter();
        }

        /// <summary>
        /// Раскрытие всех нодов, соответствующих предикату полностью (есть список нодов, и их детей)
        /// </summary>
        /// <param name="predicate">Предикат для отбора нодов для раскрытия</param>
        public void ExpandNodes(Predicate<ITreeNode> predicate)
        {
            // Passes the predicate straight to the converter's presenter, which expands the
            // matching nodes.
            _treeViewToListPresenter.Presenter.ExpandNodes(predicate);
        }


        /// <summary>
        /// Разрешено ли раскрывать ветки нажатием на NumPad *.
        /// Раскрывает все ветки верхних уровней в поиске дочерних веток раскрытия. 
        /// Однако, это может занять много времени.
        /// </summary>
        protected virtual bool AllowRecursiveBranchExpansion
        {
            get
            {
                return false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts are looked up by name. A missing part leaves the property null.
            // Without PART_ScrollViewer, ScrollChanged is never raised.
            ScrollViewer = Template.FindName("PART_ScrollViewer", this) as ScrollViewer;
            if (ScrollViewer != null)
            {
                ScrollViewer.ScrollChanged += OnScrollChanged;
            }

            // FilterNext and OnPreviewKeyDown both check FilterEdit for null before using it.
            FilterEdit = Template.FindName("PART_FilterEdit", this) as ButtonEdit;
        }

        void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Forwarding lets outside code, and this class's own handler, react to scrolling
            // without reaching into the template.
            ScrollChanged?.Invoke(this, e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (LayoutHelper.SuppressEvents)
                return;

            if (SelectedNodeClicked == null)
                return;

            // Takes the first node in SelectedItems, which is not necessarily the clicked one.
            // When nothing is selected, the event is still raised with a null node.
            var selectedNode = SelectedItems.OfType<ITreeNode>().FirstOrDefault();
            SelectedNodeClicked(this, new TreeNodeEventArgs(selectedNode));
        }

        public ICommand ItemDoubleClickCommand
        {
            get { return _itemDoubleClickCommand; }
        }

        public ICommand ToggleItemCheckCommand
        {
            get { return _toggleItemCheckCommand; }
        }

        public ICommand FilterNextCommand
        {
            get { return _filterNextCommand; }
        }

        /// <summary>
        /// Queued at Send priority, so the selection change happens after the caller returns even
        /// when called on the UI thread. Focus is then deferred further by FocusItem.
        /// </summary>
        public void SelectAndScrollToNode(ITreeNode node, bool setFocus)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                SelectedItem = node;
                ScrollIntoView(node);
                if (setFocus)
                {
                    FocusItem(node);
                }
            }), System.Windows.Threading.DispatcherPriority.Send);
        }

        public void ClearSelection()
        {
            // Empties the selected items directly. ClearSelectionCommand does the same through
            // UnselectAll.
            SelectedItems.Clear();
        }

        //контроллеры бьются в режимы, ставистся фокус и перебивает работу навигации
        //по деревьям с клавиатуры, с такой задержкой все работает
        private void FocusItem(object item)
        {
            // Loaded priority waits until layout has generated containers. ContainerFromItem still
            // returns null for an item with no container, such as a row outside the realized area,
            // and then nothing is focused.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var focusItem = (ListViewItem)ItemContainerGenerator.ContainerFromItem(item);
                focusItem?.Focus();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // In Extended mode, SelectedItem is the first item of the current selection, so the
            // expand, collapse and parent keys act on that node only.
            var currentItem = SelectedItem as ITreeNode;

            if ((bool)GetValue(IsInEditModeProperty))
                return;

            // Keys typed into the filter box are left to it, so arrows and +/- edit text instead
            // of expanding nodes.
            if (FilterEdit != null && FilterEdit.IsKeyboardFocusWithin)
                return;

            switch (e.Key)
            {
                // Right expands a collapsed node. Once CanUserCollapseItems allows it, the key is
                // marked handled even if the node is already expanded.
                case Key.Right:
                    if (currentItem != null && CanUserCollapseItems(currentItem))
                    {
                        if (!currentItem.ShowChildren)
                        {
                            KeepSelectionWhile(() => currentItem.ShowChildren = true);
                        }
                        e.Handled = true;
                    }
                    break;
                // Left collapses an expanded node. On a collapsed node it moves the selection to
                // the node's Parent.
                case Key.Left:
                    if (currentItem != null && CanUserCollapseItems(currentItem))
                    {
                        if (currentItem.ShowChildren)
                        {
                            KeepSelectionWhile(() => currentItem.ShowChildren = false);
                        }
                        else
                        {
                            ScrollIntoView(currentItem.Parent);
                            SelectedItem = currentItem.Parent;
                        }
                        e.Handled = true;
                    }
                    break;
                // NumPad + and - expand or collapse without marking the key handled, so the
                // ListView still sees it.
                case Key.Add:
                    if (currentItem != null && CanUserCollapseItems(currentItem))
                    {
                        KeepSelectionWhile(() => currentItem.ShowChildren = true);
                    }
                    break;
                case Key.Subtract:
                    if (currentItem != null && CanUserCollapseItems(currentItem))
                    {
                        KeepSelectionWhile(() => currentItem.ShowChildren = false);
                    }
                    break;
                // NumPad * and / ignore CanUserCollapseItems and pass the whole subtree to
                // TreeNodeHelper.
                case Key.Multiply:
                    if (currentItem != null)
                    {
                        KeepSelectionWhile(() => TreeNodeHelper.ExpandTreeItemsByLevel(currentItem, AllowRecursiveBranchExpansion));
                    }
                    break;
                case Key.Divide:
                    if (currentItem != null)
                    {
                        KeepSelectionWhile(() => TreeNodeHelper.CollapseExceptOneLevel(currentItem));
                    }
                    break;
                // Toggles every selected node in turn. With AllowMultiSelect false and A and B
                // both selected and unchecked, toggling A checks it, then toggling B unchecks A
                // and checks B, so only B ends up checked.
                case Key.Space:
                    if (currentItem != null)
                    {
                        e.Handled = true;
                        foreach (var item in SelectedItems.OfType<ITreeNode>())
                        {
                            ToggleItemCheck(item);
                        }
                    }
                    break;
                // Return raises SelectedNodeClicked for the current node and does not mark the key
                // handled.
                case Key.Return:
                    if (currentItem != null)
                    {
                        SelectedNodeClicked?.Invoke(this, new TreeNodeEventArgs(currentItem));
                    }
                    break;
            }
        }

        /// <summary>
        /// Hook for subclasses. The default allows every node to be expanded and collapsed by
        /// keyboard and double-click.
        /// </summary>
        protected virtual bool CanUserCollapseItems(ITreeNode selectedNodeItem)
        {
            return true;
        }

        /// <summary>
        /// Expanding or collapsing can change which rows exist. The selected item is captured
        /// first, and focus goes back to its container once layout has run.
        /// </summary>
        void KeepSelectionWhile(Action action)
        {
            var selectedItem = SelectedItem;
            action();
            FocusItem(selectedItem);
        }

        void OnItemDoubleClick(object itemObj)
        {
            var item = itemObj as ITreeNode;
            if (item == null)
                return;

            // Ctrl+double-click clears the filter. UpdateFilter then sees the stored node and an
            // empty string and hooks ListViewScrollChanged. If FilterString is already the empty
            // string, no change callback fires and the node stays stored until a later update.
            var controlIsPressed = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
            if (controlIsPressed)
            {
                _nodeToSelectWhenFilterIsEmpty = item;
                FilterString = string.Empty;
                return;
            }

            // Only nodes with children are expanded or collapsed, and the expander toggles before
            // the check state.
            if (item.HasChildren && CanUserCollapseItems(item))
            {
                item.ShowChildren = !item.ShowChildren;
            }

            if (ChangeItemCheckedStateOnDoubleClick)
            {
                ToggleItemCheck(item);
            }

            ItemDoubleClick?.Invoke(this, new TreeNodeEventArgs(item));
        }

        void ToggleItemCheck(object itemObj)
        {
            var item = itemObj as ITreeNode;
            if (item == null)
                return;

            // A node that cannot be checked is left unchanged and raises no event.
            if (!item.CanBeChecked)
                return;

            if (!AllowMultiSelect)
            {
                // Walks the whole tree from the roots in post-order. If the item itself is already
                // checked, it is skipped here and then toggled off below, leaving no node checked.
                TraverseTree(TreeNodesCollection, node =>
                {
                    //handle case when node checked 
                    if (node.IsChecked && !node.Equals(item))
                    {
                        node.IsChecked = false;
                        NotifyOfCheckedNodesChanged(node);
                    }
                });
            }

            item.IsChecked = !item.IsChecked;
            NotifyOfCheckedNodesChanged(item);
        }

        void NotifyOfCheckedNodesChanged(ITreeNode item)
        {
            CheckedNodesChanged?.Invoke(this, new TreeNodeEventArgs(item));
        }

        /// <summary>
        /// Children are visited before their parent. A node whose Children is null simply ends that
        /// branch.
        /// </summary>
        static void TraverseTree(IEnumerable<ITreeNode> nodes, Action<ITreeNode> action)
        {
            if (nodes == null)
                return;

            foreach (var node in nodes)
            {
                TraverseTree(node.Children, action);
                action(node);
            }
        }

        /// <summary>
        /// Walks Items in display order. The first match is the candidate, the selected item is
        /// recorded when reached, and the first match after both becomes the result. Example: items
        /// A B C D, matches B and D, C selected: B is the candidate, C is recorded, and D is the
        /// result. With D selected instead, no later match exists, so the search wraps to B.
        /// </summary>
        void FilterNext(bool focusFilterEdit = false)
        {
            // Ctrl+F3, or an empty filter, only focuses the filter box and does not search.
            if (focusFilterEdit || string.IsNullOrEmpty(FilterString))
            {
                FilterEdit?.Focus();
                return;
            }

            ITreeNode itemFindLast = null,
                      itemFindCandidate = null,
                      itemFindResult = null;
            foreach (var item in Items.OfType<ITreeNode>())
            {
                // Matches against FilterRule with the whole string directly, without the
                // FilterRuleAllWords splitting that UpdateFilter may use. A null rule finds
                // nothing.
                if (FilterRule != null && FilterRule.Matches(item, FilterString))
                {
                    //если мы уже нашли совпадение, то по логике данной функции это уже готовый ответ. 
                    //только выборку догоним до конца, вдруг найдется проскочивший в фокус
                    if (itemFindCandidate != null && itemFindLast != null && itemFindResult == null)
                    {
                        itemFindResult = item;
                    }
                    if (itemFindCandidate == null)
                    {
                        itemFindCandidate = item;
                        //в наборе нашли совпадения, но еще не нашли фокус, нужно его проверить в этом же
                        //проходе, никаких таких ограничений, поэтому даже дополнительного условия не завожу
                        if (itemFindLast != null)
                        {
                            // Selection already passed before this first match, so this match is
                            // the next one and the loop can stop.
                            break;
                        }
                        //фиксируем возможность сразу вернуть найденный вариант, когда фильтр был введен,
                        //но подсветить не был введен и стоит фокус на нем, можно сразу возвращать
                        if (FilterEdit != null && FilterEdit.IsKeyboardFocused)
                        {
                            break;
                        }
                    }
                }
                // The selection is recorded only after the match check, so a selected matching
                // item is never returned as its own next match.
                if (itemFindLast == null &&
                    item == SelectedItem)
                {
                    itemFindLast = item;
                }
            }
            //Если небыло второго совпадения, то возвращаем первое
            itemFindResult = itemFindResult ?? itemFindCandidate;
            if (itemFindResult != null)
            {
                SelectAndScrollToNode(itemFindResult, true);
            }
        }

        void UpdateFilter()
        {
            var filterRule = FilterRule;
            var filterString = FilterString;

            if (_nodeToSelectWhenFilterIsEmpty != null && string.IsNullOrEmpty(filterString))
            {
                // Removing the handler before adding it keeps at most one subscription, however
                // many times the filter is updated while empty.
                ScrollChanged -= ListViewScrollChanged;
                ScrollChanged += ListViewScrollChanged;
            }

            if (TreeNodesCollection != null 
                && filterRule != null)
            {
                if (string.IsNullOrEmpty(filterString))
                {
                    _treeViewToListPresenter.Presenter?.ResetFilter();
                }
                else
                {
                    if (SplitByWordsForFilterRule)
                    {
                        var allWordsRule = new FilterRuleAllWords(filterString);
                        // The presenter is null-checked, so no filter is applied when the
                        // converter has no presenter.
                        _treeViewToListPresenter.Presenter?.ApplyFilter(node => allWordsRule.Matches(filterRule, node));
                    }
                    else
                    {
                        _treeViewToListPresenter.Presenter?.ApplyFilter(node => filterRule.Matches(node, filterString));
                    }
                }
            }

            // True only when the filter string is non-empty and no top-level node IsVisible, or
            // there is no collection. An empty filter always gives false. Only the root nodes are
            // checked.
            IsFiltrationResultEmpty = !string.IsNullOrEmpty(filterString) && (TreeNodesCollection == null || !TreeNodesCollection.Any(e => e.IsVisible));
        }

        void ListViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Unsubscribes first, so the restore runs on one scroll event only.
            ScrollChanged -= ListViewScrollChanged;

            // Background priority lets the layout work that caused the scroll finish first.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var lastChild = _nodeToSelectWhenFilterIsEmpty.Children?.LastOrDefault();

                SelectAndScrollToNode(_nodeToSelectWhenFilterIsEmpty, true);

                if (lastChild != null)
                {
                    // This runs inside the current callback, before the Send-priority selection
                    // that SelectAndScrollToNode queued, so the last child is brought into view
                    // before the node.
                    ScrollIntoView(lastChild);
                }

                // The queued selection holds the node as its own argument, so clearing the field
                // here does not affect it.
                _nodeToSelectWhenFilterIsEmpty = null;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// A new ActionCommand is created on each read. It calls Selector.UnselectAll.
        /// </summary>
        public ICommand ClearSelectionCommand => new ActionCommand(p => UnselectAll());

        void InvalidateSearchWords()
        {
            // Splits on single spaces only, so tabs and other whitespace stay inside words.
            SearchWords = FilterString?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Set from the template in OnApplyTemplate, and null until a template containing
        /// PART_ScrollViewer is applied.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get;
            private set;
        }

        public ButtonEdit FilterEdit { get; private set; }
    }
}
