/*
 * Code-behind for an object list viewer that links its search box to an ObjectsListViewModel and
 * saves and restores its layout. When the list's DataContext changes, it moves its event
 * subscriptions from the old view model to the new one and re-raises its own CurrentParentChanged
 * and SelectedItemChanged. Properties marked SerializableSetting (grid layouts, selection, toolbar
 * mode) are persisted through SettingsSerializer. Setting UniqueName hooks a restore on Loaded and
 * a save on Unloaded and on dispatcher shutdown. The search commands open a hidden search panel by
 * clicking its show button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.SearchBox;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    public partial class ObjectListViewer : ISupportSettingsSerialization
    {
        /// <summary>
        /// Defaults to true; when false both search commands do nothing and the search edit is
        /// collapsed on parent changes.
        /// </summary>
        public static readonly DependencyProperty ShowSearchBoxProperty = DependencyProperty.Register(
            nameof(ShowSearchBox), typeof(bool), typeof(ObjectListViewer), new PropertyMetadata(true));

        public static readonly DependencyProperty EmptyDataPlaceholderTextProperty = DependencyProperty.Register(
            nameof(EmptyDataPlaceholderText), typeof(string), typeof(ObjectListViewer));

        public bool ShowSearchBox
        {
            get { return (bool)GetValue(ShowSearchBoxProperty); }
            set { SetValue(ShowSearchBoxProperty, value); }
        }

        public string EmptyDataPlaceholderText
        {
            get { return (string)GetValue(EmptyDataPlaceholderTextProperty); }
            set { SetValue(EmptyDataPlaceholderTextProperty, value); }
        }

        // В этой группе хранится информация, необходимая для корректого восстановления представления объектов
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        // ReSharper disable ValueParameterNotUsed

        /// <summary>
        /// Параметры разметки панели навигации
        /// </summary>
        [SerializableSetting(Version = 3)]
        public GridInfoS NavigationGridInfo
        {
            // The getter reads the grid's current layout and the setter applies a stored one; the
            // value lives in the grid, not in a field.
            get { return GridInfoS.FromGrid(navigationPanelGrid); }
            set { GridInfoS.ApplyToGrid(navigationPanelGrid, value); }
        }

        /// <summary>
        /// Параметры разметки области отображения объектов в представлении
        /// </summary>
        [SerializableSetting(Version = 5)]
        public GridInfoS WorkplaceGridInfo
        {
            get { return GridInfoS.FromGrid(objectListViewLayoutRoot); }
            set { GridInfoS.ApplyToGrid(objectListViewLayoutRoot, value); }
        }

        /// <summary>
        /// Идентификаторы выделенных объектов
        /// </summary>
        [SerializableSetting(Version = 2)]
        public List<Guid> Selection { get; set; }

        /// <summary>
        /// Кнопки действий на панели
        /// </summary>
        [SerializableSetting]
        public ToolbarButtonMode ToolbarButtonsMode
        {
            // Delegates to the toolbar, so a restored mode takes effect immediately.
            get { return objectListViewerToolbar.ButtonsMode; }
            set { objectListViewerToolbar.ButtonsMode = value; }
        }
        // ReSharper restore ValueParameterNotUsed
        // ReSharper restore UnusedAutoPropertyAccessor.Global

        /// <summary>
        /// Уникальное имя представления, используется для сохранения состояния
        /// </summary>
        public string UniqueName
        {
            get { return (string)GetValue(UniqueNameProperty); }
            set { SetValue(UniqueNameProperty, value); }
        }

        public static readonly DependencyProperty UniqueNameProperty = DependencyProperty.Register("UniqueName", typeof(string), typeof(ObjectListViewer),
            new PropertyMetadata(null, UniqueNameChanged));

        /// <summary>
        /// Следует ли при загрузке переходить к ранее выделенным объектам
        /// </summary>
        public bool RestoreListViewStateFromXml
        {
            get { return (bool)GetValue(RestoreListViewStateFromXmlProperty); }
            set { SetValue(RestoreListViewStateFromXmlProperty, value); }
        }

        /// <summary>
        /// Defaults to false: the selection is still saved, but it is not reapplied on load.
        /// </summary>
        public static readonly DependencyProperty RestoreListViewStateFromXmlProperty =
            DependencyProperty.Register("RestoreListViewStateFromXml", typeof(bool), typeof(ObjectListViewer), new PropertyMetadata(false));

        public event EventHandler<NodeViewModelChangedEventArgs> SelectedItemChanged;

        public event EventHandler<NodeViewModelChangedEventArgs> CurrentParentChanged;

        public ObjectListViewer()
        {
            InitializeComponent();

            objectsList.DataContextChanged += ObjectsListDataContextChanged;
            // The Loaded handler restores settings and then removes itself.
            Loaded += ObjectListViewerOnLoaded;
        }

        /// <summary>
        /// Each read builds a new DelegateCommand; ShowSearchBox is checked when the command runs,
        /// not when it is created.
        /// </summary>
        public ICommand FocusSearchBoxCommand => (new DelegateCommand(() =>
        {
            if (!ShowSearchBox) return;
            // A hidden panel is opened through its button; OnShowSearchAnimationCompleted runs
            // this command again, and if the grid is visible by then the second pass focuses the
            // edit and updates its popup.
            if (navigationSearchGrid.Visibility != Visibility.Visible)
            {
                ButtonClickHelper.InvokeClick(showSearchButton);
            }
            else
            {
                searchEdit.Focus();
                searchEdit.UpdatePopup();
            }
        }));


        public ICommand ShowSearchBoxCommand => (new DelegateCommand<ISearchExpression>(e =>
        {
            if (!ShowSearchBox) return;
            if (navigationSearchGrid.Visibility != Visibility.Visible)
            {
                ButtonClickHelper.InvokeClick(showSearchButton);
            }

            // The expression is put in the edit whether or not it is valid; only a valid one
            // starts a search.
            searchEdit.SearchExpression = e;
            if (e.IsValid)
            {
                searchEdit.SearchCommand.Execute(e);
            }
        }));

        private void ObjectsListDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old view model keeps it from calling into this viewer after it is
            // replaced.
            if (e.OldValue is ObjectsListViewModel oldObjectsListViewModel)
            {
                oldObjectsListViewModel.CurrentParentChanged -= OnCurrentParentChanged;
                oldObjectsListViewModel.SelectedNodesChanged -= OnSelectedItemChanged;
                oldObjectsListViewModel.UiSearchStringChanged -= UiSearchStringChanged;
            }

            if (e.NewValue is ObjectsListViewModel newObjectsListViewModel)
            {
                newObjectsListViewModel.CurrentParentChanged += OnCurrentParentChanged;
                newObjectsListViewModel.SelectedNodesChanged += OnSelectedItemChanged;
                newObjectsListViewModel.UiSearchStringChanged += UiSearchStringChanged;

                // Raised at once so subscribers learn the new view model's state without waiting
                // for its next change.
                RaiseCurrentParentChanged(newObjectsListViewModel.CurrentParent);
                RaiseSelectedItemChanged(newObjectsListViewModel.SelectedItem);
            }
        }

        private void UiSearchStringChanged(object sender, UiSearchStringChangedEventArgs e)
        {
            // ExecuteSearch goes through ShowSearchBoxCommand, which opens the panel and runs a
            // valid expression; otherwise only the edit's expression is replaced.
            if (e.ExecuteSearch)
            {
                ShowSearchBoxCommand?.Execute(e.SearchExpression);
            }
            else
            {
                searchEdit.SearchExpression = e.SearchExpression;
            }
        }

        private void OnCurrentParentChanged(object sender, EventArgs e)
        {
            // The sender is the view model subscribed in ObjectsListDataContextChanged.
            var objectsListViewModel = (ObjectsListViewModel)sender;
            RaiseCurrentParentChanged(objectsListViewModel.CurrentParent);

            // Re-syncs the search edit with ShowSearchBox on every parent change.
            searchEdit.Visibility = ShowSearchBox ? Visibility.Visible : Visibility.Collapsed;
            // Moving away from search results while the panel is open closes it through the hide
            // button.
            if (navigationSearchGrid.Visibility == Visibility.Visible && !(objectsListViewModel.CurrentParent is SearchResultsViewModel))
            {
                ButtonClickHelper.InvokeClick(hideSearchButton);
            }
        }

        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            var objectsListViewModel = (ObjectsListViewModel)sender;
            RaiseSelectedItemChanged(objectsListViewModel.SelectedItem);
        }

        private void RaiseSelectedItemChanged(INodeViewModel newValue)
        {
            SelectedItemChanged?.Invoke(this, new NodeViewModelChangedEventArgs(newValue));
        }

        private void RaiseCurrentParentChanged(NodeViewModel newValue)
        {
            CurrentParentChanged?.Invoke(this, new NodeViewModelChangedEventArgs(newValue));
        }

        private static void UniqueNameChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var objectListViewer = (ObjectListViewer)sender;
            // Restore happens on the next Loaded; saving is hooked to both Unloaded and dispatcher
            // shutdown, so the layout is written at whichever occurs.
            objectListViewer.Loaded += ObjectListViewerOnLoaded;

            // ReSharper disable once ImplicitlyCapturedClosure - objectListViewer != null
            objectListViewer.Dispatcher.SubscribeShutdownStarted(objectListViewer, o => SaveLayout(o));

            // ReSharper disable once ImplicitlyCapturedClosure - objectListViewer != null
            objectListViewer.Unloaded += (s, a) => SaveLayout(objectListViewer);
        }

        /// <summary>
        /// Сохраняет параметры, относящиеся к отображению текущего представления объектов
        /// </summary>
        public static void SaveLayout(ObjectListViewer objectListViewer)
        {
            // Copies the current list selection into Selection so it is saved with the other
            // SerializableSetting properties.
            objectListViewer.Selection = ListViewState.GetListViewState(objectListViewer.objectsList);
            SettingsSerializer.Current.Save(objectListViewer);
        }

        private static void ObjectListViewerOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // ReSharper disable once PossibleNullReferenceException
            var objectListViewer = (ObjectListViewer)sender;
            // Restore runs first, so Selection holds the stored ids by the time it is read below.
            SettingsSerializer.Current.Restore(objectListViewer);

            // ReSharper disable once PossibleNullReferenceException
            if (objectListViewer.DataContext is ObjectListViewerViewModel viewModel)
            {
                // The selection is reapplied only when RestoreListViewStateFromXml is true and the
                // DataContext is an ObjectListViewerViewModel.
                var selection = objectListViewer.RestoreListViewStateFromXml ? objectListViewer.Selection : null;
                if (selection != null) ListViewState.RestoreListViewState(objectListViewer.objectsList, selection);
            }

            objectListViewer.Loaded -= ObjectListViewerOnLoaded;
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Only WorkplaceGridInfo gets a default, taken from the layout grid.
            defaultValuesByName.Add("WorkplaceGridInfo", GridInfoEx.GetDefaultGridInfo(objectListViewLayoutRoot));
        }

        public bool Convert(ref object value, int version)
        {
            // Performs no conversion of stored values and reports false.
            return false;
        }

        private void OnShowSearchAnimationCompleted(object sender, EventArgs e)
        {
            FocusSearchBoxCommand.Execute(null);
        }
    }
}
