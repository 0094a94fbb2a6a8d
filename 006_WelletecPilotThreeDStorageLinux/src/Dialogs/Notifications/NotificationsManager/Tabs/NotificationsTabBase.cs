/*
 * Base class for a notification tab. It holds the shared services, subscribes to the event
 * aggregator so a reconnect reloads the projections repository, and tracks whether the tab is
 * active and has unread items. Subclasses report list changes through
 * RaiseNotificationsListChanged, which raises NewNotification. NotificationTabHeader wraps a tab
 * for use as its header and exposes the tab's runtime type.
 */
using System;
using System.ComponentModel;
using Avalonia.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Common;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using Welletec.Pilot.VirtualFileSystem;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager.Tabs
{
    public abstract class NotificationsTabBase : ReactiveObject, INotificationsTab, IDisposable,
        IHandle<ReconnectEventArgs>
    {
        public abstract string Name { get; }
        public abstract Brush Brush { get; }


        protected NotificationsTabBase(IEventAggregator events, IContextWrapper context, IDialogService dialogService,
             INavigationProvider navigationProvider,
             IPilotStorage pilotStorage, IConnectionListener connectionListener, ITrayController trayController)
        {
            // Unlike the other services, events is not null-checked; it is used unchecked at the
            // end of the constructor and in Dispose.
            _events = events;
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _navigationProvider = navigationProvider ?? throw new ArgumentNullException(nameof(navigationProvider));
            _pilotStorage = pilotStorage ?? throw new ArgumentNullException(nameof(pilotStorage));
            _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));
            _trayController = trayController ?? throw new ArgumentNullException(nameof(trayController));
            // Registers this tab for ReconnectEventArgs; Dispose removes the registration.
            events.Subscribe(this);
        }

        public virtual void Dispose()
        {
            _events.Unsubscribe(this);
        }

        /// <summary>
        /// Each read creates a new header object around this tab.
        /// </summary>
        public object Header => new NotificationTabHeader(this);

        /// <summary>
        /// Defaults to false, so a subclass that does not override it is never made visible by
        /// NotificationManager.
        /// </summary>
        public virtual bool HasNotifications => false;

        public virtual bool HasUnreadNotifications
        {
            get => _hasUnreadNotifications;
            protected set
            {
                if (_hasUnreadNotifications == value)
                {
                    return;
                }

                // While the tab is active, a request to set unread to true is ignored; false is
                // always applied. Example: an active tab receiving a new item stays at false.
                if (IsActive && value)
                {
                    return;
                }
                
                _hasUnreadNotifications = value;
                this.RaisePropertyChanged(nameof(HasUnreadNotifications));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                // Runs only on a real change, because equal values return early above.
                OnIsActiveChanged();
            }
        }
        
        public abstract void HideNotification(Guid id);

        public event EventHandler<NotificationsListChangedEventArgs> NewNotification;

        public virtual void Handle(ReconnectEventArgs message)
        {
            // The constructor never assigns _repository, so it stays null until the first
            // reconnect event unless a subclass sets it.
            _repository = _context.GetRepository();
        }
        
        
        protected virtual void OnIsActiveChanged()
        {
            if (IsActive)
            {
                // Activating the tab clears the unread flag. IsActive is already true here, but
                // the setter's guard only blocks true values, so false gets through.
                HasUnreadNotifications = false;
            }
        }

        /// <summary>
        /// The action reaches NotificationManager, which handles Remove specially and shows the
        /// dialog for every other action.
        /// </summary>
        protected void RaiseNotificationsListChanged(CollectionChangeAction action)
        {
            NewNotification?.Invoke(this, new NotificationsListChangedEventArgs(action));
        }

        public override string ToString()
        {
            return Name;
        }
        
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
    }

    public class NotificationTabHeader : ReactiveObject
    {
        public NotificationTabHeader(NotificationsTabBase tab)
        {
            Tab = tab;
        }

        public NotificationsTabBase Tab { get; private set; }

        /// <summary>
        /// The runtime type of the wrapped tab, for example NotificationsTab rather than this base
        /// class.
        /// </summary>
        public Type TabType => Tab.GetType();
    }
}
