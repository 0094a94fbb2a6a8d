/*
 * Enumerates notification kinds in numbered blocks of ten: object changes, annotations, tasks,
 * calendar, messages and chats, and system. Each block leaves unused numbers before the next one
 * starts, and protobuf writes each kind by its number.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// What a notification tells about. The values are stored and sent as numbers, so a new kind
    /// goes at the end and no value is reused.
    /// </summary>
    [ProtoContract]
    public enum NotificationChangeKind
    {
        /// <summary>
        /// Zero is the enum's default, so a kind never set reads as None.
        /// </summary>
        None = 0,

        // Object changes
        Created = 1,
        /// <summary>
        /// Object kinds run from 1 to 14; 15 to 19 are unused.
        /// </summary>
        Deleted = 2,
        Moved = 3,
        Renamed = 4,
        Restored = 5,
        Access = 6,
        Attribute = 7,
        File = 8,
        Signature = 9,
        Unlocked = 10,
        Freezed = 11,
        Unfreezed = 12,
        ObjectSubscribe = 13,
        NotificationObjectReload = 14,

        // Annotations
        AnnotationAdded = 20,
        /// <summary>
        /// Annotation kinds take 20 to 25, leaving 26 to 29 free.
        /// </summary>
        AnnotationDeleted = 21,
        AnnotationChanged = 22,
        AnnotationMessageAdded = 23,
        AnnotationMessageDeleted = 24,
        AnnotationMessageChanged = 25,

        // Tasks
        Attachment = 30,
        /// <summary>
        /// Task kinds run from 30 to 46, the largest block.
        /// </summary>
        Title = 31,
        Description = 32,
        StateAssigned = 33,
        StateInProgress = 34,
        StateOnValidation = 35,
        StateReturnedAfterValidation = 36,
        StateRevoked = 37,
        TaskAdded = 38,
        TaskAssigned = 39,
        TaskInProgress = 40,
        TaskOnValidation = 41,
        TaskReturnToWork = 42,
        TaskRevoked = 43,
        Deadline = 44,
        Comment = 45,
        Edited = 46,

        // Calendar
        CalendarEvent = 50,
        /// <summary>
        /// Calendar kinds take 50 to 52.
        /// </summary>
        CalendarEventFreezed = 51,
        CalendarEventUnfreezed = 52,

        // Messages and chats
        Message = 60,
        /// <summary>
        /// Message and chat kinds run from 60 to 75.
        /// </summary>
        PrivateMessage = 61,
        UserMessage = 62,
        MessageRead = 63,
        MessagesRead = 64,
        MarkedAsRead = 65,
        MessageReactionAdded = 66,
        UnreadMessageDeleted = 67,
        AgregationMessages = 68,
        ChatMessagesAgregatedNotification = 69,
        AddedToChat = 70,
        RemovedFromChat = 71,
        ChatMemberMessage = 72,
        ChatMemberRemovedMessage = 73,
        ChatMemberDeleted = 74,
        ChatMemberRestored = 75,

        // System
        Alert = 80,
        /// <summary>
        /// System kinds start at 80; LimitsReached is the highest value.
        /// </summary>
        Automation = 81,
        LimitsReached = 82
    }
}
