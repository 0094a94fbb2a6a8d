/*
 * Builds a ChatControl for an object Guid. The options parameter defaults to null, and
 * NewChatControlOptions gives a starting options object.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IChatControlsProvider
    {
        ChatControl GetObjectChatsControl(Guid objectId, IChatControlsOptions options = null);
        IChatControlsOptions NewChatControlOptions();
    }
}
