/*
 * View model for notifications about repository objects. Opening the item hides it and then picks
 * a target: a note or annotation message parsed from the changed file name, the Favorites view,
 * the new chats tab, or the object itself. Subscription notices open nothing. Unsubscribing hides
 * the entry at once, then loads the object at high priority and removes the current person from
 * its subscribers if they are still listed.
 */
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Controls.Notifications;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using NavTargetType = Welletec.Pilot.ProjectionsRepository.NavTargetType;

namespace Welletec.Pilot.Client.Dialogs.Notifications
{
    internal class ObjectNotificationViewModel : NotificationViewModelBase
    {
        private readonly IConnectionListener _connectionListener;
        private readonly DelegateCommand _unsubscribeCommand;

        public ObjectNotificationViewModel(INotificationsTab notificationsTab, INavigationProvider navigationProvider, INNotification notification,
            IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher) 
            : base(notificationsTab, navigationProvider, notification, repository, dispatcher)
        {
            if (connectionListener == null)
            {
                throw new ArgumentNullException("connectionListener");
            }
            _connectionListener = connectionListener;
            // Built once and reused, unlike the commands in NotificationItem, which are recreated
            // on every read.
            _unsubscribeCommand = new DelegateCommand(Unsubscribe);
        }

        public ICommand UnsubscribeCommand { get { return _unsubscribeCommand; } }

        protected override ImageSource GetIcon()
        {
            // The icon comes from the object type named in the notification, resolved against the
            // repository's current metadata version.
            return TypeIconConverter.Convert(_repository.GetType(_notification.TypeId), _repository.GetMetadataVersion());
        }

        protected override ImageSource GetOverlayIcon()
        {
            return null;
        }

        protected override void NavigateToItem()
        {
            Hide();

            var noteChatMessageId = string.Empty;

            if (NameOfChangedFile != null)
            {
                if (NameOfChangedFile.IsAnnotationMessageFile() || NameOfChangedFile.IsAnnotationFile())
                {
                    // Both marker words are removed and the text after the first underscore is
                    // taken: a name that becomes "_X_Y" splits into empty, X and Y, and yields X.
                    // The name must still contain an underscore after removal, and Guid.Parse
                    // below requires that segment to be a GUID.
                    noteChatMessageId = NameOfChangedFile
                        .Replace("Note_Chat_Message", string.Empty)
                        .Replace("Annotation", string.Empty)
                        .Split('_')[1];
                }
            }

            // An empty id means no note or annotation file was named, so ordinary object
            // navigation applies.
            if (!string.IsNullOrEmpty(noteChatMessageId))
            {
                _navigationProvider.ShowObject(new NavigationTarget(SourceId, VersionTime.Ticks, Guid.Parse(noteChatMessageId)));
            }
            else
            {
                if (_notification.ChangeKind == NotificationChangeKind.ObjectSubscribe)
                {
                    // Subscription notices only dismiss the entry; nothing is opened.
                    return;
                }

                if (_notification.SourceKind == NotificationSourceKind.Favorite)
                {
                    // Favorite-sourced notices open the object through the Favorites target,
                    // passing DateTime.MinValue as the time.
                    _navigationProvider.ShowObject(SourceId, DateTime.MinValue, new object[] { NavTargetType.Favorites });
                }
                else if (_notification.ChangeKind == NotificationChangeKind.PrivateMessage)
                {
                    _navigationProvider.ShowObject(NavigationTarget.NewChatsTab);
                }
                else
                    _navigationProvider.ShowObject(SourceId);
            }
        }

        private void Unsubscribe()
        {
            // The entry is hidden before the load starts, so it disappears even when the object is
            // not found or the person is not subscribed.
            _notificationsTab.HideNotification(Id);

            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.High);
            loader.Load(new[] {_notification.ObjectId}, objCollection =>
            {
                var o = objCollection.FirstOrDefault();
                if (o == null)
                {
                    return;
                }

                var currentPersonId = _repository.CurrentPerson().Id;
                // Nothing is written when the object is missing or the current person is not among
                // its subscribers, so repeated unsubscribes change nothing.
                if (!o.Subscribers.Contains(currentPersonId))
                {
                    return;
                }

                IModifier modifier = _repository.NewModifier();
                // The edit is staged on a fresh modifier and takes effect only when Apply is
                // called.
                modifier.EditObject(o.Source).RemoveSubscriber(currentPersonId);
                modifier.Apply();
            });
        }
    }
}
