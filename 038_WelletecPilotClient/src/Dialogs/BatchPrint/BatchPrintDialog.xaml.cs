/*
 * Hosts the batch print window and keeps its settings across sessions: on load the current
 * settings serializer restores this window's serializable settings, and on unload it saves them
 * and then clears the batch print view. The saved settings are the window placement, stored with
 * the system store kind, and two print indents that read and write the shared printer user
 * settings directly, so restoring them changes those printer settings as well. The close button
 * does not close the window here; it runs the view model's cancel command.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Dialogs.BatchPrint.BatchPrintControl;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Dialogs.BatchPrint
{
    public partial class BatchPrintDialog : PureWindow, ISupportSettingsSerialization
    {
        public BatchPrintDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            Welletec.Pilot.Common.SettingsSerializer.Current.Restore(this);
        }

        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            Welletec.Pilot.Common.SettingsSerializer.Current.Save(this);
            // The view is cleared only after Save, so settings are written while the window's
            // state is still intact.
            batchPrintView.Clear();
        }

        /// <summary>
        /// The cast is null-safe: if the DataContext is not a BatchPrintDialogViewModel, clicking
        /// close does nothing.
        /// </summary>
        protected override void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as BatchPrintDialogViewModel)?.CancelCommand.Execute(null);
        }

        [SerializableSetting(StoreKind.System)]
        public Welletec.Pilot.VisualElements.Tools.WindowStateS SavedState
        {
            get { return Welletec.Pilot.VisualElements.Tools.WindowStateS.GetWindowState(this); }
            set { Welletec.Pilot.VisualElements.Tools.WindowStateS.ApplyToWindow(this, value); }
        }

        /// <summary>
        /// Marked version 2, but Convert below never converts a stored value.
        /// </summary>
        [SerializableSetting(Version = 2)]
        public double IndentX
        {
            get => Welletec.Pilot.XpsRender.Printer.PrinterUserSettings.IndentX;
            set
            {
                Welletec.Pilot.XpsRender.Printer.PrinterUserSettings.IndentX = value;
            }
        }

        [SerializableSetting(Version = 2)]
        public double IndentY
        {
            get => Welletec.Pilot.XpsRender.Printer.PrinterUserSettings.IndentY;
            set
            {
                Welletec.Pilot.XpsRender.Printer.PrinterUserSettings.IndentY = value;
            }
        }

        public string UniqueName => "Batch Print Dialog";

        /// <summary>
        /// Leaves the dictionary empty, so no default values are supplied here.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false for every value and version and leaves value unchanged.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
