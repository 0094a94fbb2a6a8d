/*
 * Keeps a list of visible notification tabs in step with which tabs hold notifications, and opens
 * or closes the notifications dialog through the dialog service as those tabs change. The one tab,
 * built in the constructor, raises NewNotification on each list change. The handler first
 * recomputes which tabs are visible. On a removal it closes the dialog once that tab is empty.
 * Otherwise it shows the dialog and, unless the user has captured it, selects the source tab and
 * raises this manager's own NewNotification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager.Tabs.Notifications;
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using Welletec.Pilot.VirtualFileSystem;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager
{
    public class NotificationManager : ReactiveObject, INotificationsManager, IDisposable
    {
        private readonly IDialogService _dialogService;

        public event EventHandler NewNotification;

        private readonly ObservableCollection<INotificationsTab> _visibleNotificationTabs;

        private readonly IExtensionsService _extensionsService;

        public NotificationManager(
            IEventAggregator events,
            IContextWrapper context,
            IDialogService dialogService,
            INavigationProvider navigationProvider,
            IConnectionListener connectionListener,
            IPilotStorage pilotStorage,
            ITrayController trayController,
            IExtensionsService extensionsService = null)
        {
            _dialogService = dialogService;
            _extensionsService = extensionsService;
            NotificationsTab = new NotificationsTab(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController, _extensionsService);
            NotificationsTab.NewNotification += NotificationsCollectionChanged;
            _visibleNotificationTabs = new ObservableCollection<INotificationsTab>();
            // Runs once here so that notifications the tab already holds at construction make it
            // visible straight away.
            UpdateTabsVisibility();
        }

        public NotificationsTab NotificationsTab { get; protected set; }

        private void UpdateTabsVisibility()
        {
            // Each tab is added when it has notifications but is not yet visible, and is removed
            // and deactivated when it is visible but empty.
            foreach (var tab in Tabs)
            {
                if (!_visibleNotificationTabs.Contains(tab) && tab.HasNotifications)
                {
                    InsertNewVisibleTab(tab);
                }

                if (_visibleNotificationTabs.Contains(tab) && !tab.HasNotifications)
                {
                    _visibleNotificationTabs.Remove(tab);
                    tab.IsActive = false;
                }
            }

            // A tab is selected automatically only when exactly one is visible; with zero or
            // several visible tabs the current selection stays as it is.
            if (_visibleNotificationTabs.Count == 1)
            {
                SelectedTab = _visibleNotificationTabs[0];
            }
        }

        /// <summary>
        /// Puts the tab before the first visible tab that comes later in Tabs, so the visible order
        /// matches Tabs order. Example: Tabs [A,B,C] and visible [A,C]; inserting B (index 1) meets
        /// C (index 2 &gt; 1) and inserts at position 1, giving [A,B,C]. A tab that is not in Tabs
        /// is ignored.
        /// </summary>
        private void InsertNewVisibleTab(INotificationsTab newTab)
        {
            var newTabIndex = Tabs.IndexOf(newTab);
            if (newTabIndex == -1)
            {
                return;
            }
            for (var i = 0; i < _visibleNotificationTabs.Count; i++)
            {
                var visibleTab = _visibleNotificationTabs[i];
                var visibleTabIndex = Tabs.IndexOf(visibleTab);
                
                if (newTabIndex < visibleTabIndex)
                {
                    _visibleNotificationTabs.Insert(i, newTab);
                    return;
                }
            }

            _visibleNotificationTabs.Add(newTab);
        }

        public INotificationsTab SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                // The reference check stops a change notification when the same tab is assigned
                // again.
                if (ReferenceEquals(_selectedTab, value))
                {
                    return;
                }

                _selectedTab = value;

                this.RaisePropertyChanged(nameof(SelectedTab));
            }
        }

        public ObservableCollection<INotificationsTab> NotificationTabs => _visibleNotificationTabs;
        
        /// <summary>
        /// The setter raises a change on every assignment, even an unchanged value. While this is
        /// true, new notifications still show the dialog but neither move the selection nor raise
        /// NewNotification.
        /// </summary>
        public bool IsCapturedByUser
        {
            get => _isCapturedByUser;
            set
            {
                _isCapturedByUser = value;
                this.RaisePropertyChanged(nameof(IsCapturedByUser));
            }
        }

        /// <summary>
        /// A new list is built on every access and holds only NotificationsTab, so IndexOf and
        /// every loop work on this fresh one-item list.
        /// </summary>
        private List<INotificationsTab> Tabs => new List<INotificationsTab> { NotificationsTab};

        public void Dispose()
        {
            foreach (var tab in Tabs)
            {
                tab.Dispose();
            }
        }
        
        private void NotificationsCollectionChanged(object sender, NotificationsListChangedEventArgs e)
        {
            UpdateTabsVisibility();

            // A removal never shows the dialog. It closes the dialog only when the sender is a
            // NotificationsTab with no notifications left.
            if (e.Action == CollectionChangeAction.Remove)
            {
                var tab = sender as NotificationsTab;
                if (tab?.HasNotifications == false)
                {
                    _dialogService.CloseNotifications(this);
                }
                return;
            }

            _dialogService.ShowNotifications(this, false);

            if (IsCapturedByUser)
            {
                return;
            }

            // A hard cast, unlike the `as` above: a sender that is not an INotificationsTab throws
            // InvalidCastException here.
            var source = (INotificationsTab)sender;
            SelectedTab = source;

            NewNotification?.Invoke(this, EventArgs.Empty);
        }

        private bool _isCapturedByUser;

        private INotificationsTab _selectedTab;
    }
}
