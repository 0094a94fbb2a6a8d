/*
 * Translates a notification change kind into its localized display text through a fixed lookup
 * table.
 */
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager.Tabs
{
    public static class NotificationChangeKindToStringMapper
    {
        /// <summary>
        /// Performs a lookup only. Kinds absent from the table, such as MessagesRead or
        /// MessageRead, throw NotSupportedException instead of returning null, so callers must pass
        /// only listed kinds.
        /// </summary>
        public static string Map(NotificationChangeKind notificationChangeKind)
        {
            if (NotificationChangeKindToStringDict.TryGetValue(notificationChangeKind, out string description))
            {
                return description;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The static initializer runs once, when the class is first used, so the resource strings
        /// are read at that moment; a later culture change is not reflected. Some kinds use text
        /// whose resource name differs from the kind: for example, CalendarEvent maps to the
        /// deadline string.
        /// </summary>
        private static readonly Dictionary<NotificationChangeKind, string> NotificationChangeKindToStringDict = new Dictionary<NotificationChangeKind, string>()
        {
            { NotificationChangeKind.Created, Resources.ChangeKindCreated },
            { NotificationChangeKind.Deleted, Resources.ChangeKindDeleted },
            { NotificationChangeKind.Moved, Resources.ChangeKindMoved },
            { NotificationChangeKind.Renamed, Resources.ChangeKindRenamed },
            { NotificationChangeKind.Restored, Resources.ChangeKindRestored},
            { NotificationChangeKind.Access, Resources.ChangeKindAccess},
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
            { NotificationChangeKind.ChatMemberMessage, Resources.ChatMemberNotificationText },
            { NotificationChangeKind.AgregationMessages, Resources.AgregationMessagesText },
            { NotificationChangeKind.ChatMemberRemovedMessage, Resources.ChatMemberRemovedNotificationText },
            { NotificationChangeKind.Attachment, Resources.ChangeKindAttachment },
            { NotificationChangeKind.Title, Resources.ChangeKindTitle },
            { NotificationChangeKind.Description, Resources.ChangeKindDescription },
            { NotificationChangeKind.StateAssigned, Resources.ChangeKindStateAssigned },
            { NotificationChangeKind.StateInProgress, Resources.ChangeKindStateInProgress },
            { NotificationChangeKind.StateOnValidation, Resources.ChangeKindStateOnValidation },
            { NotificationChangeKind.StateReturnedAfterValidation, Resources.ChangeKindStateReturnedAfterValidation },
            { NotificationChangeKind.StateRevoked, Resources.ChangeKindStateRevoked},
            { NotificationChangeKind.Unlocked, Resources.ChangeKindUnlocked},
            { NotificationChangeKind.CalendarEvent, Resources.ChangeKindDeadline},
            { NotificationChangeKind.CalendarEventFreezed, Resources.ChangeKindFreezed},
            { NotificationChangeKind.CalendarEventUnfreezed, Resources.ChangeKindUnfreezed}
        };


    }
}
