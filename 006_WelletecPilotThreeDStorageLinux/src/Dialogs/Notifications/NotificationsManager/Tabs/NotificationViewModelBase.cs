/*
 * Base view model for one notification row. It wraps an INNotification and exposes its fields for
 * binding. Message is built from the initiator's display name plus localized action text. A
 * Message change is raised again when the repository initializes or reports person updates, so the
 * name shows once person data is there. Items compare equal by notification Id.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager.Tabs
{
    public abstract class NotificationViewModelBase : NotificationItem,
        IListener<INPerson>, IDispatchingListener
    {
        protected readonly IProjectionsRepository _repository;
        protected readonly IContextThreadDispatcher _dispatcher;
        protected readonly INNotification _notification;
        protected Image _icon;


        protected NotificationViewModelBase(
            INotificationsTab notificationsTab,
            INavigationProvider navigationProvider,
            INNotification notification,
             IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher) : base(notificationsTab, navigationProvider)
        {
            _notification = notification ?? throw new ArgumentNullException(nameof(notification));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            // Both registrations make the repository call back into this item. That is what lets
            // Message refresh after the repository initializes or sends persons.
            _repository.Initialized += OnRepositoryInitialized;
            _repository.Subscribe(this);
        }

        public override Guid Id => _notification.Id;

        public Guid SourceId => _notification.ObjectId;
        public DateTime VersionTime => _notification.VersionTime;

        public string NameOfChangedFile => _notification.NameOfChangedFile;

        /// <summary>
        /// Line breaks in the title become spaces so What fits on one line; a null title yields
        /// null.
        /// </summary>
        public string What => _notification.Title?.Replace(Environment.NewLine, @" ");

        public string Message
        {
            get
            {
                // Alerts show their own message and skip the mapper, which has no Alert entry and
                // would throw.
                if (_notification.ChangeKind == NotificationChangeKind.Alert)
                {
                    return _notification.Message;
                }

                var person = GetPersonDisplayName();
                // Example: initiator display name "Name" and kind Renamed give "Name " followed by
                // the ChangeKindRenamed text. With no initiator, or an empty name, only the action
                // text is returned.
                if (!string.IsNullOrEmpty(person))
                {
                    return person + @" " + GetActionDisplayName();
                }
                return GetActionDisplayName();
            }
        }

        public NotificationChangeKind Action => _notification.ChangeKind;
        public NotificationSourceKind SourceKind => _notification.SourceKind;
        public DateTime When => _notification.DateTime;

        public IContextThreadDispatcher Dispatcher => _dispatcher;
        
        /// <summary>
        /// Any batch of persons refreshes Message, whatever it contains; the persons themselves are
        /// not examined.
        /// </summary>
        public void Notify(IEnumerable<INPerson> e)
        {
            Invalidate();
        }
        
        /// <summary>
        /// Hides the item first, then asks the navigation provider to show the object whose id is
        /// SourceId.
        /// </summary>
        protected override void NavigateToItem()
        {
            Hide();
            _navigationProvider.ShowObject(SourceId);
        }

        private string GetPersonDisplayName()
        {
            if (!_notification.InitiatedByPersonId.HasValue)
            {
                return null;
            }

            var id = _notification.InitiatedByPersonId.Value;
            var person = _repository.GetPerson(id);
            return person.DisplayName;
        }

        private string GetActionDisplayName()
        {
            return NotificationChangeKindToStringMapper.Map(_notification.ChangeKind);
        }

        private void OnRepositoryInitialized(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void Invalidate()
        {
            this.RaisePropertyChanged(nameof(Message));
        }

        /// <summary>
        /// Identity is the notification Id alone, so two view models built for the same
        /// notification are equal. GetHashCode uses the same Id, keeping hash-based collections
        /// consistent with Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as NotificationViewModelBase;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
