/*
 * Code-behind for the print rules grid. On load it initializes every print rule through the view
 * model's loader and listens for rule deletion. On unload it saves all formats and stops
 * listening. It also persists the grid's column layout as a user setting with a default sort, and
 * handles the checkbox, printer combo box and text box events raised from the markup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl
{
    public partial class PrinterMasterView : UserControl, ISupportSettingsSerialization
    {
        public PrinterMasterView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public PrinterMasterViewModel ViewModel
        {
            get { return DataContext as PrinterMasterViewModel; }
        }

        /// <summary>
        /// When settings are stored, reading captures printRulesDataGrid's current layout, and
        /// assigning a stored layout applies it to the grid.
        /// </summary>
        [SerializableSettingAttribute(StoreKind.User, false, 0)]
        public GridLayoutInfoS GridLayout
        {
            get { return GridLayoutInfoS.FromDataGrid(printRulesDataGrid); }

            set { GridLayoutInfoS.ApplyToDataGrid(printRulesDataGrid, value); }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ViewModel.PrintMasterLoader.PrintRules.ForEach(f => ViewModel.PrintMasterLoader.Initialize(f));
            ViewModel.RuleDeleted += OnRuleDeleted;

        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Saving and unsubscribing are skipped when DataContext is not a
            // PrinterMasterViewModel.
            if (ViewModel != null)
            {
                ViewModel.SaveFormats();
                ViewModel.RuleDeleted -= OnRuleDeleted;
            }
        }

        private void OnRuleChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            var rule = checkBox?.DataContext as FormatSettingsParams;

            if (rule == null)
                return;

            // Only checkboxes bound to a FormatSettingsParams reach the loader, which is handed
            // the checked rule to process the rest of its group.
            ViewModel.PrintMasterLoader.UncheckOtherRulesInGroup(rule);
        }

        private void OnPrinterSelectionChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            var printerComboBox = sender as ComboBox;
            // Changes made while the drop-down is closed leave the selected rule's IsEnabled
            // untouched.
            if (printerComboBox != null && printerComboBox.IsDropDownOpen)
            {
                ViewModel.SelectedSetting.IsEnabled = true;
            }
        }

        public string UniqueName
        {
            get { return "PrintRulesView"; }
        }

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // The default layout sorts by the first column, then by UniversalFormatSize so equal
            // paper sizes group together regardless of orientation, then by FormatFullName.
            var layout = GridLayoutInfoS.GetSortByFirstColumnLayout(ListSortDirection.Ascending);

            layout.SortDescriptions.Add(new SortStateS(nameof(FormatSettingsParams.UniversalFormatSize), ListSortDirection.Ascending));
            layout.SortDescriptions.Add(new SortStateS(nameof(FormatSettingsParams.FormatFullName), ListSortDirection.Ascending));
            defaultValuesByName[nameof(GridLayout)] = layout;
        }

        public bool Convert(ref object value, int version)
        {
            // No stored value is converted, for any version.
            return false;
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;
            if (string.IsNullOrEmpty(box?.Text))
                return;
            // The caret position and the edited rule are captured now, because the selection may
            // be cleared before the queued check runs.
            var selectionStart = box.CaretIndex;
            var editingItem = ViewModel.SelectedSetting;

            // At Loaded priority, after pending layout work, a rule that lost its selection is
            // reselected and the caret is put back; a caret at 0 is left alone.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (editingItem != null && ViewModel.SelectedSetting == null)
                {
                    ViewModel.SelectedSetting = editingItem;
                    if (selectionStart != 0)
                    {
                        box.CaretIndex = selectionStart;
                    }
                }
            }));
        }

        private void OnRuleDeleted(object sender, EventArgs eventArgs)
        {
            // Returns keyboard focus to the grid after a rule is removed.
            printRulesDataGrid.Focus();
        }
    }
}
