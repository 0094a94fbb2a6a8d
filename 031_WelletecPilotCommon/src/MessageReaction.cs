/*
 * Read-only pairing of an emoji with the ids of the persons who reacted with it.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    public class MessageReaction
    {
        public MessageReaction(string emoji, IReadOnlyList<int> personIds)
        {
            Emoji = emoji;
            PersonIds = personIds;
        }

        public string Emoji { get; }

        public IReadOnlyList<int> PersonIds { get; }
    }
}
