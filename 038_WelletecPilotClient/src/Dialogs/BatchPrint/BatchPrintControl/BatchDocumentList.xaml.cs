/*
 * Hosts a batch-printing document list whose layout and preview option are saved on unload and
 * restored on load through SettingsSerializer. The serializer reads and writes the properties
 * marked SerializableSetting: the sizes of two grids, the column layout of the documents data grid
 * and the auto-preview flag, which lives in the view model. After restoring, loading also
 * re-evaluates the apply-printing-rules command and restores the print ticket of the selected
 * document. PriorityProvider is a small holder for one integer priority.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using CommonServiceLocator;
using Welletec.Pilot.Client.DocumentPreview;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    /// <summary>
    /// Keeps one integer priority that callers read and overwrite; the parameterless constructor
    /// leaves it at 0.
    /// </summary>
    internal class PriorityProvider : IPriorityProvider
    {
        private int _priority;

        public PriorityProvider()
        {
            
        }

        public PriorityProvider(int priority)
        {
            _priority = priority;
        }

        public int GetPriority()
        {
            return _priority;
        }

        public void SetPriority(int priority)
        {
            _priority = priority;
        }
    }
    /// <summary>
    /// Логика взаимодействия для BatchDocumentList.xaml
    /// </summary>
    public partial class BatchDocumentList : ISupportSettingsSerialization
    {
        public BatchDocumentList()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Null whenever DataContext is not a BatchDocumentListViewModel, so the load and
        /// context-menu handlers check it first.
        /// </summary>
        private BatchDocumentListViewModel ViewModel => DataContext as BatchDocumentListViewModel;

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            // Restore writes saved values through the setting properties below, including
            // IsAutoShowingPreviewEnabled, which goes straight into the view model.
            SettingsSerializer.Current.Restore(this);

            if (ViewModel != null)
            {
                // The command's enabled state is raised again once the control is loaded, so bound
                // controls query CanExecute anew.
                ViewModel.ApplyPrintingRulesCommand.RaiseCanExecuteChanged();
                ViewModel.SelectedDocument?.RestorePrintTicket();
            }
        }

        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            // Reads the same setting properties as Restore, so layout changes made while the
            // control was shown are kept.
            SettingsSerializer.Current.Save(this);
        }

        public void Clear()
        {
            xpsPreview.Clear(false);
        }

        /// <summary>
        /// Version 2 tags the stored format; Convert below returns false for every version.
        /// </summary>
        [SerializableSetting(Version = 2)]
        public GridInfoS RootGrid
        {
            get => GridInfoS.FromGrid(layoutRoot);
            set => GridInfoS.ApplyToGrid(layoutRoot, value);
        }

        [SerializableSetting(Version = 2)]
        public GridInfoS SettingsGrid
        {
            get => GridInfoS.FromGrid(settingsRoot);
            set => GridInfoS.ApplyToGrid(settingsRoot, value);
        }

        [SerializableSetting(Version = 2)]
        public GridLayoutInfoS DocumentsDataGrid
        {
            get => GridLayoutInfoS.FromDataGrid(documentsDataGrid);
            set => GridLayoutInfoS.ApplyToDataGrid(documentsDataGrid, value);
        }

        [SerializableSetting]
        public bool IsAutoShowingPreviewEnabled { get => ViewModel.IsAutoShowingPreviewEnabled; set => ViewModel.IsAutoShowingPreviewEnabled = value; }

        /// <summary>
        /// A constant, so every instance of this control reports the same name.
        /// </summary>
        public string UniqueName => "Batch Document List";
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Only two of the four settings get defaults: the data grid sorted ascending by its
            // first column, and auto-preview switched on.
            defaultValuesByName["DocumentsDataGrid"] = GridLayoutInfoS.GetSortByFirstColumnLayout(System.ComponentModel.ListSortDirection.Ascending);
            defaultValuesByName["IsAutoShowingPreviewEnabled"] = true;
        }

        /// <summary>
        /// Performs no conversion for any value or version and always reports false.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }

        private void OnContextMenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            // The menu items are rebuilt from the view model each time the context menu opens.
            ViewModel?.BuildContextMenu(new ContextMenuBuilder(documentsDataGrid.ContextMenu.Items));
        }
    }
}
