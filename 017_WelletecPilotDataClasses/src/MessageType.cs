/*
 * Chat message kinds numbered implicitly from TextMessage at zero to AccessRecordsClear, so each
 * value depends on its position and inserting a member shifts all later values.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    public enum MessageType
    {
        TextMessage,
        ChatCreation,
        ChatMembers,
        MessageRead,
        MessageAnswer,
        ChatChanged,
        ChatRelation,
        MessageDropUnreadCounter,
        EditTextMessage,
        MessageReaction,
        File,
        Location,
        /// <summary>
        /// Unknown is 12, not zero, so default(MessageType) is TextMessage.
        /// </summary>
        Unknown,
        Encrypted,
        TextOriginal,
        ForwardMessage,
        Notification,
        ReceiveRequest,
        ReceiveProhibited,
        StatusDelivered,
        // Named by the desktop client (038).
        Question,
        Tasks,
        // Named by the plug-in host (076).
        Mail,
        MailFolder,
        ChatFolder,
        AccountCreate,
        AccountUpdate,
        FileLock,
        AccessRecordsClear
    }
}
