/*
 * Shows the connection settings dialog and reports whether it was accepted. The service keeps a
 * list of its open windows, so a call made while a connect dialog is already open brings that
 * dialog forward instead of building a second one. Otherwise it builds the view and its view model
 * around the settings store, shows the view modally and drops it from the list on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;

namespace Welletec.Pilot.Client
{
    internal class ConnectionDialogService : IConnectionDialogService
    {
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        /// <summary>
        /// Holds only the windows this instance has shown.
        /// </summary>
        private readonly IList<Window> _dialogs;

        public ConnectionDialogService(IConnectionSettingsStore connectionSettingsStore)
        {
            if (connectionSettingsStore == null) throw new ArgumentNullException(nameof(connectionSettingsStore));
            _connectionSettingsStore = connectionSettingsStore;
            _dialogs = new List<Window>();
        }

        public bool ChangeSettings(Action<Action> openFilesValidation, IOidcAuthHandler oidcAuthHandler, DialogShowMode mode)
        {
            var activatedWindow = _dialogs.FirstOrDefault(x => x?.GetType() == typeof(ConnectDialogView));
            if (activatedWindow != null)
            {
                activatedWindow.Activate();
                // Returns at once rather than waiting for the dialog, and a null result counts as
                // false.
                return activatedWindow.DialogResult.GetValueOrDefault();
            }

            var view = new ConnectDialogView();
            if (mode == DialogShowMode.Standalone)
            {
                view.SetValue(StandaloneWindowBehavior.EnableProperty, true);
            }

            var viewModel = new ConnectDialogViewModel(_connectionSettingsStore, view, view.prView, new DatabaseUriValidationStrategy(), oidcAuthHandler, openFilesValidation, Properties.Resources.ServerNameCaption, "http://servername:5545/basename");
            view.DataContext = viewModel;
            // Dependent mode gets an owner window; any other mode gets neither this nor the
            // taskbar button.
            view.ShowInTaskbar = mode == DialogShowMode.Standalone;
            if (mode == DialogShowMode.Dependent)
                ((DialogWindow)view).SetParentWindow(LayoutHelper.GetOwnerWindow());

            _dialogs.Add(view);
            // Without this removal, later calls would keep finding the closed window and never
            // open a new one.
            view.Closed += (s, a) => { _dialogs.Remove(view); };
            return view.ShowDialog().GetValueOrDefault();
        }
    }
}
