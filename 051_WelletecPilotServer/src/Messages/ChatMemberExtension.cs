/*
 * Decides whether a chat member should get a notification for a message. The member's notify flag
 * only admits text and file messages, while a deleted member is never notified. Otherwise a
 * mention of the member's login, a file reply to the member's own message, or a mention newly
 * added by an edit still triggers a notification.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    internal static class ChatMemberExtension
    {
        /// <summary>
        /// The message and person loaders are awaited only on branches that need them, so a
        /// notifiable member skips both lookups.
        /// </summary>
        public static async Task<bool> IsNotifiableAsync(
            this DChatMember member,
            INMessage message,
            Func<Guid, Task<INMessage>> loadMessage,
            Func<int, Task<INPerson>> loadPerson)
        {
            if (member.IsNotifiable && !member.IsDeleted &&
                message.Type is MessageType.TextMessage or MessageType.File)
                return true;

            // Deletion overrides every later rule, including mentions.
            if (member.IsDeleted)
                return false;

            if (message.Type is MessageType.TextMessage or MessageType.File)
            {
                var textData = message.GetMessageData<DTextMessageData>();
                // Mentions apply even when the member has turned notifications off.
                if (MessageMentions.IsPersonMentioned(textData, (await loadPerson(member.PersonId)).Login))
                    return true;
            }

            if (message.Type == MessageType.File && message.RelatedMessageId.HasValue)
            {
                var related = await loadMessage(message.RelatedMessageId.Value);
                if (related.CreatorId == member.PersonId)
                    return true;
            }

            // Edits notify only when the mention is new compared with the previous version.
            if (message.Type == MessageType.EditTextMessage && message.RelatedMessageId.HasValue)
            {
                var textData = message.GetMessageData<DTextMessageData>();
                var person = await loadPerson(member.PersonId);
                if (MessageMentions.IsPersonMentioned(textData, person.Login))
                {
                    var related = await loadMessage(message.RelatedMessageId.Value);
                    // Edits without a server date are ignored; with none left, the original
                    // message is the baseline.
                    var lastEdit = related.RelatedMessages.Where(x => x.Type == MessageType.EditTextMessage && x.ServerDate.HasValue)
                        .OrderByDescending(x => x.ServerDate.Value)
                        .FirstOrDefault();

                    var messageToCompare = lastEdit ?? related;

                    // Если упоминание было добавлено при последнем  редактировании оно учитывается
                    var relatedText = messageToCompare.GetMessageData<DTextMessageData>();
                    // A baseline with null text gives no notification.
                    if (relatedText?.Text is not null &&
                        !MessageMentions.IsPersonMentioned(relatedText, person.Login))
                        return true;
                }
            }

            return false;
        }
    }
}
