/*
 * Saves and restores the layout of the type details view: the column layout and sort of the
 * attributes and child-types grids, and the sizes in the layout root grid. Settings are restored
 * on load, and they are saved on unload and when the dispatcher begins shutting down. The last
 * known attributes layout is held in _sortingState. It is refreshed on each restore and after each
 * user sort, and reapplied each time ViewModel changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin
{
    internal partial class TypeDetailsView : ISupportSettingsSerialization
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(TypeDetailsViewModel), typeof(TypeDetailsView), new PropertyMetadata(null, OnViewModelChanged));

        public TypeDetailsViewModel ViewModel
        {
            get { return (TypeDetailsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        public TypeDetailsView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // Saving when shutdown starts keeps the layout if the app closes without unloading the
            // view first.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, self => self.SaveState());
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SettingsSerializer.Current.Restore(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SaveState();
        }

        private void SaveState()
        {
            SettingsSerializer.Current.Save(this);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (TypeDetailsView)d;
            var model = (TypeDetailsViewModel)e.NewValue;
            // The view model becomes the DataContext of the layout root grid only, not of the
            // whole view.
            view.typeDetailsLayoutRoot.DataContext = model;

            // Until a layout has been restored or sorted, _sortingState is null and nothing is
            // reapplied.
            if (view._sortingState != null)
                view.AttributesLayoutInfoS = view._sortingState;
        }

        [SerializableSetting]
        public GridLayoutInfoS AttributesLayoutInfoS
        {
            get { return GridLayoutInfoS.FromDataGrid(attributesDataGrid); }
            set
            {
                GridLayoutInfoS.ApplyToDataGrid(attributesDataGrid, value);
                _sortingState = value;
            }
        }

        [SerializableSetting]
        public GridLayoutInfoS ChildTypesLayoutInfoS
        {
            get { return GridLayoutInfoS.FromDataGrid(childTypesDataGrid); }
            set { GridLayoutInfoS.ApplyToDataGrid(childTypesDataGrid, value); }
        }

        [SerializableSetting]
        public GridInfoS GridInfo
        {
            get { return GridInfoS.FromGrid(typeDetailsLayoutRoot); }
            set { GridInfoS.ApplyToGrid(typeDetailsLayoutRoot, value); }
        }

        private GridLayoutInfoS _sortingState;

        #region ISupportSettingsSerialization

        public string UniqueName
        {
            get { return "Type Details View"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // With no saved settings, both grids start sorted by their first column in ascending
            // order. GridInfo has no default.
            defaultValuesByName["AttributesLayoutInfoS"] = GridLayoutInfoS.GetSortByFirstColumnLayout(ListSortDirection.Ascending);
            defaultValuesByName["ChildTypesLayoutInfoS"] = GridLayoutInfoS.GetSortByFirstColumnLayout(ListSortDirection.Ascending);
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        #endregion

        private void DataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            // DataGrid raises Sorting before it changes the sort. The capture is therefore
            // deferred to Loaded priority, so it reads the grid after the new sort is in place.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => _sortingState = AttributesLayoutInfoS));
        }
    }
}
