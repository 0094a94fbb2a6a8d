/*
 * Decides whether a chat message mentions a user by searching its text for the login prefixed with
 * @, ignoring case. The message overloads accept only text message types and, when related
 * messages are given, check the newest original text instead of the message itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public static class MessageMentions
    {
        public static bool IsPersonMentioned(this DTextMessageData data, string login)
        {
            if (data?.Text is null || string.IsNullOrEmpty(login))
                return false;
            // This is a substring match, so the login ann also matches a text containing @anna.
            return data.Text.IndexOf($"@{login}", StringComparison.InvariantCultureIgnoreCase) != -1;
        }

        public static bool IsPersonMentioned(this INMessage message, string login)
        {
            if (message?.Data is null)
                return false;
            if (message.Type != MessageType.TextMessage && message.Type != MessageType.EditTextMessage && message.Type != MessageType.TextOriginal)
                return false;
            return message.GetMessageData<DTextMessageData>().IsPersonMentioned(login);
        }

        public static bool IsPersonMentioned(this INMessage message, IEnumerable<INMessage> relatedMessages, string login)
        {
            // Only TextOriginal entries with a server date count; with none of them, or with a
            // null list, the message itself is checked.
            var originalMessage = relatedMessages?
                .Where(x => x.Type == MessageType.TextOriginal && x.ServerDate.HasValue)
                .OrderByDescending(x => x.ServerDate.Value)
                .FirstOrDefault();
            return (originalMessage ?? message).IsPersonMentioned(login);
        }
    }
}
