/*
 * Maintains the list of change notifications shown in the notifications manager, plus the base
 * class that the other tabs share. NotificationsTab subscribes to the projections repository on
 * each reconnect and receives batches in Notify. It filters each batch, lets extension handlers
 * consume some notifications, and turns the rest into view models placed at the top of an
 * observable list capped at 100 entries. Every removal from that list is mirrored into the
 * repository's local notification cache. NotificationsTabBase holds the injected services, listens
 * for reconnect messages, tracks the unread flag against whether the tab is active, and raises
 * NewNotification when the list changes.
 */
using Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs;
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Tools;
using INotification = Welletec.Pilot.Controls.Notifications.INotification;
using ReconnectEventArgs = Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common.ReconnectEventArgs;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager
{
    /// <summary>
    /// Becomes a repository listener in Handle(ReconnectEventArgs), which is also where _repository
    /// is set; Notify and the hide methods all use that field.
    /// </summary>
    public class NotificationsTab : NotificationsTabBase, IListener<INNotification>, IDispatchingListener, IDeferredExpectedListener
    {
        private readonly IExtensionsService _extensionsService;
        /// <summary>
        /// Upper bound on the shown list; Notify drops the oldest entries beyond it.
        /// </summary>
        private const int MAX_NOTIFICATIONS_COUNT = 100;
        private readonly ObservableCollection<INotification> _notifications;

        public NotificationsTab(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider, IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController, IExtensionsService extensionsService)
            : base(events, context, dialogService, navigationProvider, pilotStorage, connectionListener, trayController)
        {
            _extensionsService = extensionsService;
            _notifications = new ObservableCollection<INotification>();
            // Keeps the tray counter equal to the list size after every insert, remove or clear.
            _notifications.CollectionChanged += (s, a) => _trayController.NotificationsCount = _notifications.Count;
        }

        public IContextThreadDispatcher Dispatcher => _dialogService.UiThreadDispatcher;

        public ObservableCollection<INotification> Notifications => _notifications;

        public override string Name => Resources.NotificationsTabName;

        public override Brush Brush => Icons.Instance.NotificationsBrush;

        public override bool HasNotifications => _notifications.Any();

        /// <summary>
        /// A new command object is built on every read; executing it clears both the list and the
        /// local cache.
        /// </summary>
        public System.Windows.Input.ICommand ClearAllCommand => new Microsoft.Practices.Prism.Commands.DelegateCommand(HideAllNotifications);

        public override void Dispose()
        {
            _repository?.Unsubscribe(this);
            base.Dispose();
        }

        /// <summary>
        /// Replaces the base handler without calling it. The list is cleared first, but only if a
        /// repository was already set. The listener then moves from the old repository to the new
        /// one, so batches come from a single source.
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
            // An empty batch returns here, before any repository call.
            if (!newNotifications.Any())
                return;

            // The current person comes from a fresh repository lookup, not from _repository, so
            // the user's own changes are skipped.
            var currentPersonId = _context.GetRepository().CurrentPerson().Id;

            // HasFlag requires every bit of the source kind to lie inside the enabled mask; for
            // example, a Task notification is dropped when client features are None.
            var notifications = newNotifications.Where(x =>
               EnabledNotifications.HasFlag(x.SourceKind) &&
               x.InitiatedByPersonId != currentPersonId).ToList();

            // Read markers are taken from the whole batch, before the source and initiator filter,
            // so a read made by the user still hides the matching entry.
            var readMessagesNotifications = newNotifications.Where(n => n.ChangeKind == NotificationChangeKind.MessagesRead).ToList();

            // Each filtered notification is offered to the extensions; the ones they consume are
            // purged from the local cache and never displayed.
            var extensionHandledNotifications = notifications.Where(n => HandleInExtensions(n)).ToList();

            _repository.RemoveNotificationFromLocalCache(extensionHandledNotifications.Select(n => n.Id));

            // Runs before the early return below, so a batch that holds only read markers still
            // hides entries.
            HideReadMessagesNotifications(readMessagesNotifications);

            var notificationsToShow = notifications.Except(extensionHandledNotifications).Except(readMessagesNotifications).ToList();

            if (!notificationsToShow.Any())
                return;

            // Skips ids already in the list, MessageRead items with no message, and task-creation
            // notices; Distinct then compares the view models by their own equality.
            var viewModels = notificationsToShow
                .Where(x => _notifications.All(n => n.Id != x.Id))
                .Where(n => IsNotificationToShow(n))
                .Select(GetViewModel)
                .Where(vm => vm.Action != NotificationChangeKind.Created || vm.SourceKind != NotificationSourceKind.Task)
                .Distinct()
                .ToList();

            if (!viewModels.Any())
                return;

            foreach (var viewModel in viewModels)
            {
                // Inserting at index 0 puts new entries on top; within one batch the last item
                // ends up first.
                _notifications.Insert(0, viewModel);
            }

            // The oldest entries sit at the tail. For example, 103 entries give an overflowCount
            // of 3, and Skip(100) picks the last three, which are removed from the cache and then
            // from the list.
            var overflowCount = _notifications.Count - MAX_NOTIFICATIONS_COUNT;
            if (overflowCount > 0)
            {
                var toDelete = _notifications.Skip(Math.Max(0, _notifications.Count() - overflowCount)).ToList();
                _repository.RemoveNotificationFromLocalCache(toDelete.Select(x=>x.Id));

                foreach (var notification in toDelete)
                {
                    _notifications.Remove(notification);
                }
            }

            // The base setter ignores this while the tab is active.
            HasUnreadNotifications = true;
            RaiseNotificationsListChanged(CollectionChangeAction.Add);
        }

        /// <summary>
        /// Rejects only the singular MessageRead kind when it lacks a Message; MessagesRead is
        /// handled earlier as a read marker.
        /// </summary>
        public bool IsNotificationToShow(INNotification notification)
        {
            if(notification.ChangeKind == NotificationChangeKind.MessageRead
                && notification.Message == null)
                return false;

            return true;
        }

        public override void HideNotification(Guid id)
        {
            // The cache entry is removed even when the id is not in the list; the event fires only
            // when an item was actually removed.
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
            // Before the first reconnect there is no repository, and neither the cache nor the
            // list is touched.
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
                // The cast relies on every list item deriving from NotificationViewModelBase, as
                // all GetViewModel results do; only the first entry with that source id is hidden
                // per marker.
                var readedNotification = _notifications.FirstOrDefault(x => ((NotificationViewModelBase)x).SourceId == readNotification.ObjectId);
                if (readedNotification != null)
                {
                    HideNotification(readedNotification.Id);
                    // The marker's own id is purged too, but only when a matching entry was found.
                    _repository.RemoveNotificationFromLocalCache(new[] { readNotification.Id });
                }
            }
        }

        private bool HandleInExtensions(INNotification notification)
        {
            // Without an extension service, nothing is consumed.
            if (_extensionsService == null)
                return false;

            // The handlers are fetched again for every notification.
            var notificationHandlers = _extensionsService.GetService<INotificationsHandler>().ToList();

            bool handled = false;
            foreach (var handler in notificationHandlers)
            {
                // Each handler runs synchronously on the UI thread and receives its own data
                // object. Because of |=, the remaining handlers are still called after one returns
                // true, and the result is true if any handler took the notification.
                _dialogService.UiThreadDispatcher.Invoke(() => handled |= handler.Handle(DataObjects.Create(notification)));
            }

            if (handled)
                return true;

            return false;
        }

        /// <summary>
        /// With no client features only project files and discussions (chat messages) come through;
        /// otherwise documents (objects) and tasks are added.
        /// </summary>
        private NotificationSourceKind EnabledNotifications
        {
            get
            {
                var features = _context.GetClientFeatures();
                return features == ClientFeatures.None ?
                    (NotificationSourceKind.PilotStorage | NotificationSourceKind.Message) :
                    (NotificationSourceKind.Object | NotificationSourceKind.PilotStorage | NotificationSourceKind.Task | NotificationSourceKind.Message);
            }
        }

        /// <summary>
        /// Any kind other than PilotStorage (project files) and Task, Message and Object included,
        /// gets the generic object view model.
        /// </summary>
        private NotificationViewModelBase GetViewModel(INNotification notification)
        {
            switch (notification.SourceKind)
            {
                case NotificationSourceKind.PilotStorage:
                    return new ProjectItemNotificationViewModel(this, _navigationProvider, _repository, _connectionListener, _dialogService.UiThreadDispatcher, _pilotStorage, notification);
                case NotificationSourceKind.Task:
                    return new TaskNotificationViewModel(this, _navigationProvider, notification, _repository, Dispatcher);
                default:
                    return new ObjectNotificationViewModel(this, _navigationProvider, notification, _repository, _connectionListener, _dialogService.UiThreadDispatcher);
            }
        }
    }

    /// <summary>
    /// Shared state for all tabs: the injected services, a reconnect handler that refreshes
    /// _repository, and the active and unread flags.
    /// </summary>
    public abstract class NotificationsTabBase : PropertyChangedBase, INotificationsTab, IDisposable, IHandle<ReconnectEventArgs>
    {
        protected readonly IEventAggregator _events;
        protected readonly IContextWrapper _context;
        protected IProjectionsRepository _repository;
        protected readonly IDialogService _dialogService;
        protected readonly INavigationProvider _navigationProvider;
        protected readonly IPilotStorage _pilotStorage;
        protected readonly IConnectionListener _connectionListener;
        protected readonly ITrayController _trayController;

        private bool _isActive;
        private bool _hasUnreadNotifications;

        protected NotificationsTabBase(IEventAggregator events, IContextWrapper context, IDialogService dialogService, INavigationProvider navigationProvider, IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController)
        {
            _events = events;
            // All dependencies except events are null-checked.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _navigationProvider = navigationProvider ?? throw new ArgumentNullException(nameof(navigationProvider));
            _pilotStorage = pilotStorage ?? throw new ArgumentNullException(nameof(pilotStorage));
            _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));
            _trayController = trayController ?? throw new ArgumentNullException(nameof(trayController));
            // Registers the tab for ReconnectEventArgs messages; Dispose undoes this.
            events.Subscribe(this);
        }

        public abstract string Name { get; }

        /// <summary>
        /// Builds a new header object on every read.
        /// </summary>
        public object Header => new NotificationTabHeader(this);

        public abstract Brush Brush { get; }

        public virtual bool HasNotifications => false;

        public virtual bool HasUnreadNotifications
        {
            get => _hasUnreadNotifications;
            // Setting true while the tab is active is ignored, so a visible tab never shows an
            // unread mark; setting false always applies.
            protected set
            {
                if (_hasUnreadNotifications == value)
                    return;

                if (IsActive && value)
                    return;

                _hasUnreadNotifications = value;
                NotifyOfPropertyChange(() => HasUnreadNotifications);
            }
        }

        public bool IsActive
        {
            get => _isActive;
            // OnIsActiveChanged runs only on an actual change.
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                OnIsActiveChanged();
            }
        }

        public abstract void HideNotification(Guid id);

        public event EventHandler<NotificationsListChangedEventArgs> NewNotification;

        public virtual void Dispose()
        {
            _events.Unsubscribe(this);
        }

        /// <summary>
        /// A derived tab that overrides this must set _repository itself, as NotificationsTab does.
        /// </summary>
        public virtual void Handle(ReconnectEventArgs message)
        {
            _repository = _context.GetRepository();
        }

        protected virtual void OnIsActiveChanged()
        {
            // Activating the tab clears the unread mark; deactivating it leaves the mark
            // unchanged.
            if (IsActive)
                HasUnreadNotifications = false;
        }

        protected void RaiseNotificationsListChanged(CollectionChangeAction action)
        {
            // The event carries only the kind of change, not the affected items.
            NewNotification?.Invoke(this, new NotificationsListChangedEventArgs(action));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class NotificationTabHeader : PropertyChangedBase
    {
        public NotificationTabHeader(NotificationsTabBase tab)
        {
            Tab = tab;
        }

        public NotificationsTabBase Tab { get; }

        /// <summary>
        /// Runtime type of the wrapped tab, for example SyncingTab.
        /// </summary>
        public Type TabType => Tab.GetType();
    }
}
