/*
 * Holds the data for the server settings screen. This is the server name from the connection
 * settings store, a command that returns to the database list, and the settings pages to show. The
 * server name is read at construction and read again each time the admin context raises
 * ConnectionRestored, so it stays current after a reconnect.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.MyAdmin
{
    internal sealed class ServerSettingsControlViewModel : PropertyChangedBase
    {
        #region Fields

        private readonly DelegateCommand _goBackCommand;
        private string _serverName;
       

        #endregion

        #region Constructor

        public ServerSettingsControlViewModel(IConnectionSettingsStore connectionSettingsStore, INavigationService navigationService, 
            IAdminContextOwner contextOwner, IEnumerable<ITitleProvider> pages)
        {
            // The command has no CanExecute condition, so it is always enabled.
            _goBackCommand = new DelegateCommand(() => navigationService.BackToDatabaseList());

            ServerName = connectionSettingsStore.ConnectionSettings.Server;
            contextOwner.ConnectionRestored += (s, a) => ServerName = connectionSettingsStore.ConnectionSettings.Server;
            // The pages are copied into a new collection, so later changes to the passed sequence
            // are not reflected here.
            ServerSettingsPages = new ObservableCollection<ITitleProvider>(pages);
        }

        #endregion

        #region Properties

        public string ServerName
        {
            get => _serverName;
            private set
            {
                // An unchanged name raises no notification, which keeps reconnects to the same
                // server from triggering needless UI refreshes.
                if (_serverName == value)
                {
                    return;
                }
                _serverName = value;
                NotifyOfPropertyChange(() => ServerName);
            }
        }

        public ICommand GoBackCommand => _goBackCommand;

        public ObservableCollection<ITitleProvider> ServerSettingsPages { get; private set; }

        #endregion
    }
}
