/*
 * Keeps the notifications tab's list newest first and capped at 100, fed by the projections
 * repository the tab subscribes to. Notify takes each batch and filters it by enabled source kind
 * and by who started it. It uses message-read entries to hide matching items, then wraps the rest
 * in view models, prepends them and trims the oldest. Every collection change pushes the count to
 * the tray controller. On reconnect the list is cleared and the tab subscribes to the context's
 * current repository. Hiding one or all entries also clears them from that repository's local
 * cache.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common;
using Welletec.Pilot.ThreeDStorageLinux.Interfaces;
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using Welletec.Pilot.ThemeLinux.Themes.SharedResources;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Properties;
using Welletec.Pilot.VirtualFileSystem;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager.Tabs.Notifications
{
    public class NotificationsTab : NotificationsTabBase, IListener<INNotification>, IDispatchingListener, IDeferredExpectedListener
    {
        private readonly IExtensionsService _extensionsService;

        /// <summary>
        /// When an insert pushes the list past this cap, the entries at the end (the oldest) are
        /// dropped from both the list and the cache.
        /// </summary>
        private const int MAX_NOTIFICATIONS_COUNT = 100;

        private readonly ObservableCollection<INotification> _notifications;
        public ObservableCollection<INotification> Notifications { get { return _notifications; } }

        public NotificationsTab(IEventAggregator events,
            IContextWrapper context,
            IDialogService dialogService,
            INavigationProvider navigationProvider,
            IPilotStorage pilotStorage,
            IConnectionListener connectionListener,
            ITrayController trayController,
            IExtensionsService extensionsService) : base(events: events, context: context, dialogService: dialogService,
            navigationProvider: navigationProvider, pilotStorage: pilotStorage, connectionListener: connectionListener,
            trayController: trayController)
        {
            _extensionsService = extensionsService;
            _notifications = new ObservableCollection<INotification>();
            // Fires on every insert, remove and clear, so the tray count always matches the list
            // length.
            _notifications.CollectionChanged += (s, a) => _trayController.NotificationsCount = _notifications.Count;
        }

        public override string Name
        {
            get { return Resources.NotificationsTabName; }
        }

        public override Brush Brush
        {
            get { return Icons.Instance.NotificationsBrush; }
        }

        public override bool HasNotifications
        {
            get { return _notifications.Any(); }
        }

        public ICommand ClearAllCommand
        {
            // Each read of this property builds a new command instance.
            get { return ReactiveCommand.Create((HideAllNotifications)); }
        }

        public override void Dispose()
        {
            _repository?.Unsubscribe(this);
            base.Dispose();
        }

        /// <summary>
        /// Hiding everything first clears the old repository's cache before the reference is
        /// replaced. Unsubscribing before subscribing keeps the old repository from still
        /// delivering batches.
        /// </summary>
        public override void Handle(ReconnectEventArgs e)
        {
            HideAllNotifications();
            _repository?.Unsubscribe(this);
            _repository = _context.GetRepository();
            _repository.Subscribe(this);
        }

        public void Notify(IEnumerable<INNotification> newNotifications)
        {
            // An empty batch returns before the repository is queried for the current person.
            if (!newNotifications.Any())
                return;

            var currentPersonId = _context.GetRepository().CurrentPerson().Id;

            // Keeps only the kinds that EnabledNotifications allows, and drops changes the current
            // person made.
            var notifications = newNotifications.Where(x => EnabledNotifications.HasFlag(x.SourceKind) && x.InitiatedByPersonId != currentPersonId).ToList();

            // Read markers are taken from the whole unfiltered batch, so a message the current
            // person read still hides its notification.
            var readMessageNotifications =
                newNotifications.Where(n => n.ChangeKind == NotificationChangeKind.MessageRead).ToList();

            var notificationsHandledByExtensions = notifications.Where(HandleInExtensions).ToList();

            _repository.RemoveNotificationFromLocalCache(notificationsHandledByExtensions.Select(n => n.Id));
            HideReadMessagesNotifications(readMessageNotifications);
            // What is left is only the displayable notifications, minus those handled by
            // extensions and the read markers.
            var newNotificationsToProcess = notifications.Except(notificationsHandledByExtensions).Except(readMessageNotifications).ToList();

            if (!newNotificationsToProcess.Any())
                return;

            // Skips ids already in the list, wraps each notification, drops RobotProcessed items
            // whose action is None, and removes duplicates by the view model's own equality.
            var viewModels = newNotificationsToProcess
                .Where(x => _notifications.All(n => n.Id != x.Id))
                .Select(GetViewModel)
                .Where(x => x.Action != NotificationChangeKind.None ||
                            x.SourceKind != NotificationSourceKind.RobotProcessed)
                .Distinct()
                .ToList();

            if (!viewModels.Any())
                return;

            // Inserting each at index 0 reverses the batch order: a batch [A, B] ends with B at
            // the top, above A.
            foreach (var viewModel in viewModels)
                _notifications.Insert(0, viewModel);

            // Example: 98 existing entries plus 5 new gives 103, so extraCount is 3; skipping 100
            // leaves the last three (oldest) to remove.
            int extraCount = _notifications.Count - MAX_NOTIFICATIONS_COUNT;
            if (extraCount > 0)
            {
                var notificationsToRemove = _notifications.Skip(Math.Max(0, (_notifications.Count() - extraCount))).ToList();
                _repository.RemoveNotificationFromLocalCache(notificationsToRemove.Select(x => x.Id));
                foreach (var id in notificationsToRemove)
                    _notifications.Remove(id);
            }

            // The unread flag and a single Add event are raised once per batch, not once per item.
            HasUnreadNotifications = true;
            RaiseNotificationsListChanged(CollectionChangeAction.Add);
        }

        public override void HideNotification(Guid id)
        {
            // The cache removal runs even when the id is not in the list; the Remove event is
            // raised only when an entry was actually removed.
            _repository.RemoveNotificationFromLocalCache(new[] { id });
            var notification = _notifications.FirstOrDefault(x => x.Id == id);
            if (notification != null)
            {
                _notifications.Remove(notification);
                RaiseNotificationsListChanged(CollectionChangeAction.Remove);
            }
        }

        public void HideAllNotifications()
        {
            // Before the first reconnect assigns a repository, this does nothing, and the list is
            // left as it is.
            if (_repository != null)
            {
                _repository.ClearNotificationsLocalCache();
                _notifications.Clear();
                RaiseNotificationsListChanged(CollectionChangeAction.Remove);
            }
        }

        private void HideReadMessagesNotifications(List<INNotification> messagesReadNotifications)
        {
            foreach (var readNotification in messagesReadNotifications)
            {
                // Matches a displayed entry's SourceId to the read marker's ObjectId; the cast
                // relies on every entry being a NotificationViewModelBase, which GetViewModel
                // guarantees. Only the first match is hidden for each marker.
                var n = _notifications.FirstOrDefault(x => ((NotificationViewModelBase)x).SourceId == readNotification.ObjectId);

                if (n != null)
                {
                    HideNotification(n.Id);
                    // The read marker's own id is removed from the cache only when a displayed
                    // entry matched it.
                    _repository.RemoveNotificationFromLocalCache(new[] { readNotification.Id });
                }
            }
        }

        private bool HandleInExtensions(INNotification notification)
        {
            return false;
        }

        /// <summary>
        /// With any client features enabled, all four source kinds are shown; with none, only
        /// approvals and tasks.
        /// </summary>
        private NotificationSourceKind EnabledNotifications => _context.GetClientFeatures() != ClientFeatures.None ? NotificationSourceKind.MyApprovals | NotificationSourceKind.MyTasks | NotificationSourceKind.ActiveProcesses | NotificationSourceKind.RobotProcessed : NotificationSourceKind.MyApprovals | NotificationSourceKind.MyTasks;

        /// <summary>
        /// Exposes the dialog service's UI-thread dispatcher, the same one handed to every view
        /// model this tab creates.
        /// </summary>
        public IContextThreadDispatcher Dispatcher
        {
            get
            {
                return _dialogService.UiThreadDispatcher;
            }
        }

        /// <summary>
        /// Every notification, whatever its source kind, becomes an ObjectNotificationViewModel
        /// bound to this tab and the current repository.
        /// </summary>
        private NotificationViewModelBase GetViewModel(INNotification notification)
        {
            var sourceKind = notification.SourceKind;

            return new ObjectNotificationViewModel(this, _navigationProvider, notification, _repository, _connectionListener, _dialogService.UiThreadDispatcher);
        }
    }
}
