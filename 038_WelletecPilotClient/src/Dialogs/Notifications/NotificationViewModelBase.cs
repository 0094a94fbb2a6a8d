/*
 * Shared view model for notifications backed by a repository notification record, mapping its
 * fields to display properties and composing the Message text. The constructor hooks the
 * repository's Initialized event and registers the item as a person listener. Either signal raises
 * a change for Message, because the initiator's display name comes from the repository and may
 * change or become available later. Equality and hashing go by notification Id, so two view models
 * for the same record count as one.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    public abstract class NotificationViewModelBase : NotificationItem, IListener<INPerson>, IDispatchingListener
    {
        protected readonly IProjectionsRepository _repository;
        protected readonly IContextThreadDispatcher _dispatcher;
        protected readonly INNotification _notification;
        protected ImageSource _icon;

        protected NotificationViewModelBase(INotificationsTab notificationsTab, INavigationProvider navigationProvider,
            INNotification notification, IProjectionsRepository repository, IContextThreadDispatcher dispatcher) 
            : base(notificationsTab, navigationProvider)
        {
            _dispatcher = dispatcher;
            _notification = notification ?? throw new ArgumentNullException("notification");
            _repository = repository ?? throw new ArgumentNullException("repository");
            _repository.Initialized += OnRepositoryInitialized;
            // Registering here means Notify runs whenever the repository reports person changes,
            // whichever persons they concern, since Notify ignores its argument.
            _repository.Subscribe(this);
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public override Guid Id
        {
            get { return _notification.Id; }
        }

        public Guid SourceId
        {
            get { return _notification.ObjectId; }
        }

        public DateTime VersionTime
        {
            get { return _notification.VersionTime; }
        }

        public string NameOfChangedFile
        {
            get { return _notification.NameOfChangedFile; }
        }

        public string What
        {
            // Newlines in the title become spaces so it stays on one line; a null title yields
            // null.
            get { return _notification.Title?.Replace(Environment.NewLine, " "); }
        }

        public string Message
        {
            get
            {
                // User messages show their own text. Other kinds are built from the initiator's
                // display name, a space and the action text: for example, name X and action text Y
                // give "X Y". If there is no initiator or the name is empty, only the action text
                // is shown.
                if (_notification.ChangeKind == NotificationChangeKind.UserMessage)
                {
                    return _notification.Message;
                }

                var personDisplayName = GetPersonDisplayName();
                if (!string.IsNullOrEmpty(personDisplayName))
                {
                    return personDisplayName + " " + GetActionDisplayName();
                }

                return GetActionDisplayName();
            }
        }

        public NotificationChangeKind Action
        {
            get { return _notification.ChangeKind; }
        }

        public NotificationSourceKind SourceKind
        {
            get { return _notification.SourceKind; }
        }

        public DateTime When
        {
            get { return _notification.DateTime; }
        }

        public void Notify(IEnumerable<INPerson> e)
        {
            Invalidate();
        }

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
            // Returns null when the notification names no initiator, which Message treats the same
            // as an empty name.
            return _repository.GetPerson(_notification.InitiatedByPersonId.Value).DisplayName;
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
            // Only Message is re-raised; cached icons keep their first value.
            NotifyOfPropertyChange("Message");
        }

        public override bool Equals(object obj)
        {
            NotificationViewModelBase nvm = obj as NotificationViewModelBase;
            // Matches any NotificationViewModelBase subclass with the same Id, so items of
            // different subclasses that share an Id are equal.
            return nvm != null && nvm.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
