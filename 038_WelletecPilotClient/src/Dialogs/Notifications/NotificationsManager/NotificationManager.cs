using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager;
using Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Tools;
using IEventAggregator = Welletec.Pilot.SDK.IEventAggregator;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The client's notification tabs (notifications, the person's locked files, modified files,
    /// rejected changes, syncing), which the main view model makes: keeps the visible subset of the
    /// tabs that hold notifications, and opens or closes the notification window as their lists
    /// change.
    /// </summary>
    public class NotificationManager : PropertyChangedBase, INotificationsManager, IDisposable
    {
        private readonly IDialogService _dialogService;
        private readonly ObservableCollection<INotificationsTab> _visibleNotificationTabs = new ObservableCollection<INotificationsTab>();
        private readonly List<INotificationsTab> _tabs;
        private INotificationsTab _selectedTab;
        private bool _isCapturedByUser;

        public event EventHandler NewNotification;

        public NotificationManager(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider,
            IConnectionListener connectionListener, IPilotStorage pilotStorage, ITrayController trayController, IExtensionsService extensionsService = null)
        {
            _dialogService = dialogService;
            _tabs = new List<INotificationsTab>
            {
                new NotificationsTab(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController, extensionsService),
                new LockedFilesTab(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController),
                new ModifiedFilesTab(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController),
                new RejectedChangesTab(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController),
                new SyncingTab(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController)
            };
            foreach (var tab in _tabs)
                tab.NewNotification += NotificationsCollectionChanged;
            UpdateTabsVisibility();
        }

        public INotificationsTab SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (ReferenceEquals(_selectedTab, value))
                    return;
                _selectedTab = value;
                NotifyOfPropertyChange(() => SelectedTab);
            }
        }

        public ObservableCollection<INotificationsTab> NotificationTabs => _visibleNotificationTabs;

        /// <summary>
        /// Set by the notification window while the user keeps it open: new notifications then
        /// neither move the selection nor raise NewNotification.
        /// </summary>
        public bool IsCapturedByUser
        {
            get => _isCapturedByUser;
            set
            {
                _isCapturedByUser = value;
                NotifyOfPropertyChange(() => IsCapturedByUser);
            }
        }

        public void Dispose()
        {
            foreach (var tab in _tabs)
                tab.Dispose();
        }

        /// <summary>
        /// Shows the tabs that hold notifications, in the order of _tabs, and hides (and
        /// deactivates) those that lost them; a single visible tab is selected.
        /// </summary>
        private void UpdateTabsVisibility()
        {
            foreach (var tab in _tabs)
            {
                if (!_visibleNotificationTabs.Contains(tab) && tab.HasNotifications)
                    InsertNewVisibleTab(tab);

                if (_visibleNotificationTabs.Contains(tab) && !tab.HasNotifications)
                {
                    _visibleNotificationTabs.Remove(tab);
                    tab.IsActive = false;
                }
            }

            if (_visibleNotificationTabs.Count == 1)
                SelectedTab = _visibleNotificationTabs[0];
        }

        private void InsertNewVisibleTab(INotificationsTab newTab)
        {
            var newTabIndex = _tabs.IndexOf(newTab);
            for (var i = 0; i < _visibleNotificationTabs.Count; i++)
            {
                if (newTabIndex < _tabs.IndexOf(_visibleNotificationTabs[i]))
                {
                    _visibleNotificationTabs.Insert(i, newTab);
                    return;
                }
            }
            _visibleNotificationTabs.Add(newTab);
        }

        /// <summary>
        /// A removal that left no tab with notifications closes the window; any other change opens
        /// it, and unless the user holds the window, selects the tab and raises NewNotification.
        /// </summary>
        private void NotificationsCollectionChanged(object sender, NotificationsListChangedEventArgs e)
        {
            UpdateTabsVisibility();

            if (e.Action == CollectionChangeAction.Remove)
            {
                if (_visibleNotificationTabs.Count == 0)
                    _dialogService.CloseNotifications(this);
                return;
            }

            _dialogService.ShowNotifications(this, false);

            if (IsCapturedByUser)
                return;

            SelectedTab = (INotificationsTab)sender;
            NewNotification?.Invoke(this, EventArgs.Empty);
        }
    }
}
