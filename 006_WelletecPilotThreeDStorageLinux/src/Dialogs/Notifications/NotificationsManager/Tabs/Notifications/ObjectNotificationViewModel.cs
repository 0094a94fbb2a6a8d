/*
 * Represents one object notification in the tab: its icon comes from the object's type, and
 * activating it navigates to the object. NavigateToItem hides the entry, then picks a target from
 * the changed file name, the change kind or the source kind. Unsubscribe hides the entry through
 * the owning tab, then loads the object at low priority. If the current person is one of the
 * object's subscribers, it applies a modifier that removes them.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools;
using Avalonia.Controls;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using Welletec.Pilot.Common;
using Welletec.Pilot.SharedClasses;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Controls.Notifications;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager.Tabs.Notifications
{
    internal class ObjectNotificationViewModel : NotificationViewModelBase
    {
        private readonly IConnectionListener _connectionListener;
        private readonly ReactiveCommand<Unit, Unit> _unsubscribeCommand;

        public ObjectNotificationViewModel(INotificationsTab notificationsTab, INavigationProvider navigationProvider,
            INNotification notification, IProjectionsRepository repository, IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher)
            : base(notificationsTab, navigationProvider, notification, repository, dispatcher)
        {
            // A missing listener fails at construction rather than later, when Unsubscribe would
            // need it to load the object.
            _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));

            _unsubscribeCommand = ReactiveCommand.Create(Unsubscribe);
        }

        public ReactiveCommand<Unit, Unit> UnsubscribeCommand => _unsubscribeCommand;

        protected override Avalonia.Controls.Image GetIcon()
        {
            // The icon depends on both the object's type and the repository's metadata version.
            return TypeIconConverter.Convert(_repository.GetType(_notification.TypeId), _repository.GetMetadataVersion());
        }

        protected override Avalonia.Controls.Image GetOverlayIcon()
        {
            return null;
        }

        protected override void NavigateToItem()
        {
            // Hiding comes first, so every branch below removes the entry, including the
            // reaction-added branch that navigates nowhere.
            Hide();

            var fileAndNoteId = string.Empty;

            if (NameOfChangedFile != null)
            {
                if (FileExtensionHelper.IsAnnotationMessageFile(NameOfChangedFile)
                    || FileExtensionHelper.IsAnnotationFile(NameOfChangedFile))
                {
                    // Both markers are stripped and the second underscore-separated part is kept:
                    // "Annotation_a_b" becomes "_a_b", which splits into ["", "a", "b"] and yields
                    // "a".
                    fileAndNoteId = NameOfChangedFile.Replace("Note_Chat_Message", string.Empty)
                                                     .Replace("Annotation", string.Empty)
                                                     .Split('_')[1]; // fileId
                }
            }

            // The branches are checked in order: a file id wins, then reaction-added does nothing,
            // tasks open the relationships view, unread-message deletion opens the new chats tab,
            // and anything else opens the object itself.
            if (!string.IsNullOrEmpty(fileAndNoteId))
            {
                // Targets the object at this notification's version time, focused on the file
                // whose id was parsed from the name.
                _navigationProvider.ShowObject(new NavigationTarget(SourceId, VersionTime.Ticks, Guid.Parse(fileAndNoteId)));
            }
            else if (_notification.ChangeKind == NotificationChangeKind.MessageReactionAdded)
            {
                return;
            }
            else if (_notification.SourceKind == NotificationSourceKind.MyTasks)
            {
                // DateTime.MinValue is passed as the time, so this target carries no particular
                // version.
                _navigationProvider.ShowObject(SourceId, DateTime.MinValue, NavTargetType.ContextRelationships);
            }
            else if (_notification.ChangeKind == NotificationChangeKind.UnreadMessageDeleted)
            {
                _navigationProvider.ShowObject(NavigationTarget.NewChatsTab);
            }
            else
            {
                _navigationProvider.ShowObject(SourceId);
            }
        }

        private void Unsubscribe()
        {
            // The entry leaves the list at once, before the asynchronous load finishes and whether
            // or not the removal later succeeds.
            _notificationsTab.HideNotification(Id);

            var objectsLoader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Low);
            objectsLoader.Load(new[] { _notification.ObjectId }, objCollection =>
            {
                var o = objCollection.FirstOrDefault();
                // If the object cannot be loaded, nothing is changed.
                if (o == null)
                    return;

                var me = _repository.CurrentPerson().Id;
                // When the current person is not a subscriber, no modifier is created, so nothing
                // is applied.
                if (!o.Subscribers.Contains(me))
                    return;

                // Edits are collected on the modifier and take effect only when Apply is called.
                var modfier = _repository.NewModifier();
                modfier.EditObject(o.Source).RemoveSubscriber(me);
                modfier.Apply();
            });
        }
    }
}
