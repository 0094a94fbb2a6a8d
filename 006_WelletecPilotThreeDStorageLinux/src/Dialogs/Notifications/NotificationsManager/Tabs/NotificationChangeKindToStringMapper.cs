/*
 * Turns a NotificationChangeKind into a localized display string by lookup in a fixed table of
 * resource strings. NotificationViewModelBase uses it to build the action part of each
 * notification message.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ThreeDStorageLinux.Properties;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.Notifications.NotificationsManager.Tabs
{
    public static class NotificationChangeKindToStringMapper
    {
        /// <summary>
        /// The table is filled once, when the class is first used, so each resource string is read
        /// at that moment and stored. Several chat kinds map to differently named resources rather
        /// than ChangeKind ones, so the displayed text for those comes from the chat resources.
        /// </summary>
        private static readonly Dictionary<NotificationChangeKind, string> NotificationChangeKindToStringDict = new Dictionary<NotificationChangeKind, string>
        {
            { NotificationChangeKind.Created, Resources.ChangeKindCreated },
            { NotificationChangeKind.Deleted, Resources.ChangeKindDeleted },
            { NotificationChangeKind.Moved, Resources.ChangeKindMoved },
            { NotificationChangeKind.Renamed, Resources.ChangeKindRenamed },
            { NotificationChangeKind.Restored, Resources.ChangeKindRestored },
            { NotificationChangeKind.Access, Resources.ChangeKindAccess },
            { NotificationChangeKind.Attribute, Resources.ChangeKindAttribute },
            { NotificationChangeKind.File, Resources.ChangeKindFile },
            { NotificationChangeKind.Signature, Resources.ChangeKindSignature },
            { NotificationChangeKind.AnnotationAdded, Resources.ChangeKindAnnotationAdded },
            { NotificationChangeKind.AnnotationDeleted, Resources.ChangeKindAnnotationDeleted },
            { NotificationChangeKind.AnnotationChanged, Resources.ChangeKindAnnotationChanged },
            { NotificationChangeKind.AnnotationMessageAdded, Resources.ChangeKindAnnotationMessageAdded },
            { NotificationChangeKind.AnnotationMessageDeleted, Resources.ChangeKindAnnotationMessageDeleted },
            { NotificationChangeKind.AnnotationMessageChanged, Resources.ChangeKindAnnotationMessageChanged },
            { NotificationChangeKind.Message, Resources.ChangeKindMessage },
            { NotificationChangeKind.ChatMemberRestored, Resources.ChatMemberNotificationText },
            { NotificationChangeKind.ChatMessagesAgregatedNotification, Resources.AgregationMessagesText },
            { NotificationChangeKind.ChatMemberDeleted, Resources.ChatMemberRemovedNotificationText },
            { NotificationChangeKind.Attachment, Resources.ChangeKindAttachment },
            { NotificationChangeKind.Title, Resources.ChangeKindTitle },
            { NotificationChangeKind.Description, Resources.ChangeKindDescription },
            { NotificationChangeKind.StateAssigned, Resources.ChangeKindStateAssigned },
            { NotificationChangeKind.StateInProgress, Resources.ChangeKindStateInProgress },
            { NotificationChangeKind.StateOnValidation, Resources.ChangeKindStateOnValidation },
            { NotificationChangeKind.StateReturnedAfterValidation, Resources.ChangeKindStateReturnedAfterValidation },
            { NotificationChangeKind.StateRevoked, Resources.ChangeKindStateRevoked },
            { NotificationChangeKind.Unlocked, Resources.ChangeKindUnlocked },
            { NotificationChangeKind.Deadline, Resources.ChangeKindDeadline  },
            { NotificationChangeKind.Freezed, Resources.ChangeKindFreezed },
            { NotificationChangeKind.Unfreezed, Resources.ChangeKindUnfreezed }
        };

        /// <summary>
        /// Callers must pass only kinds listed in the table. Alert, for example, has no entry,
        /// which is why the message view model returns the raw message for alerts before it reaches
        /// this method.
        /// </summary>
        public static string Map(NotificationChangeKind notificationChangeKind)
        {
            if (NotificationChangeKindToStringDict.TryGetValue(notificationChangeKind, out var name))
            {
                return name;
            }
            // Any kind missing from the table throws NotSupportedException with no message,
            // instead of returning a fallback string.
            throw new NotSupportedException();
        }
    }
}
