/*
 * Hosts the admin journal grid and ties its columns and saved layout to an AdminJournalViewModel.
 * When a view model is assigned, it becomes the layout root's DataContext, gets the current column
 * order and is registered to receive column-visibility changes. Later column reorders send a new
 * ordered list to it. IsActive changes are passed on to the view model. Layout is restored on
 * Loaded and saved on Unloaded or at dispatcher shutdown, and the view model saves its own
 * settings before the serializer runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.MyAdmin.UserActionJournal;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.AdminActionJournal
{
    /// <summary>
    /// Interaction logic for AdminJournalView.xaml
    /// </summary>
    public partial class AdminJournalView : ISupportSettingsSerialization, IColumnsVisibilityListener
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(AdminJournalViewModel), typeof(AdminJournalView), new PropertyMetadata(OnViewModelChanged));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(AdminJournalView), new PropertyMetadata(false, IsActiveChanged));

        public AdminJournalView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            // The weak subscription lets state be saved at application shutdown even if Unloaded
            // never fires, without the dispatcher keeping this view alive.
            WeakEvents.SubscribeShutdownStarted(Dispatcher, this, o => o.SaveState());
            Unloaded += OnUnloaded;
            journalDataGrid.ColumnReordered += (sender, args) =>
            {
                OnColumnsUpdated();
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SettingsSerializer.Current.Restore(this);
            // Restoring may change the column order, so the view model is refreshed afterwards.
            OnColumnsUpdated();
        }

        public string UniqueName => "AdminJournalTabView";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }

        public void OnColumnVisibilityChanged(string columnId, bool isVisible)
        {
            // Columns are matched by their attached id, not by header text. An id that matches no
            // column is ignored.
            var column = journalDataGrid?.Columns.FirstOrDefault(c => GridColumnInfoS.GetId(c) == columnId);
            if (column == null)
                return;

            column.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public AdminJournalViewModel ViewModel
        {
            get => (AdminJournalViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private static void IsActiveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var view = (AdminJournalView)sender;
            var newIsActive = (bool)e.NewValue;
            view.ViewModel?.OnIsActiveChanged(newIsActive);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (AdminJournalView)d;
            var newViewModel = (AdminJournalViewModel)e.NewValue;
            view.journalViewLayoutRoot.DataContext = newViewModel;
            view.OnColumnsUpdated();

            newViewModel?.SetColumnsVisibilityListener(view);
            // Covers the case where IsActive was set before any view model existed, when
            // IsActiveChanged had nothing to notify.
            if (view.IsActive)
                view.ViewModel?.OnIsActiveChanged(true);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveState();
        }

        private void SaveState()
        {
            ViewModel?.SaveSettings();
            SettingsSerializer.Current.Save(this);
        }

        private void OnColumnsUpdated()
        {
            // Does nothing until a view model has been placed in DataContext, so reorders or loads
            // that happen earlier are skipped.
            if (!(journalViewLayoutRoot?.DataContext is AdminJournalViewModel viewModel) || journalDataGrid == null)
                return;

            // Sorting by DisplayIndex gives the on-screen order after drag reordering. For
            // example, if the third column is dragged to the front, it comes first here even
            // though its position in Columns is unchanged.
            var orderedColumnsInfo =
                journalDataGrid.Columns
                    .OrderBy(c => c.DisplayIndex)
                    .Select(c => new JournalColumnInfo(GridColumnInfoS.GetId(c), c.Header.ToString()))
                    .ToList();

            viewModel.OrderedColumnsInfo = orderedColumnsInfo;
        }
    }
}
