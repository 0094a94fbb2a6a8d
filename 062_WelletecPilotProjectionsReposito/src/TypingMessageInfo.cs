/*
 * Immutable pair of a chat id and a person id, both set once in the constructor.
 */
using System;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class TypingMessageInfo
    {
        public Guid ChatId { get; }

        public int PersonId { get; }

        public TypingMessageInfo(Guid chatId, int personId)
        {
            ChatId = chatId;
            PersonId = personId;
        }
    }
}
