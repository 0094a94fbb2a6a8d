/*
 * Chat message with a raw byte payload, creator, type and chat id; ServerDate is nullable unlike
 * LocalDate, and related messages appear both by id and as a sequence.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INMessage :IProvideDto<DMessage>
    {
        Guid Id { get; }
        byte[] Data { get; }
        int CreatorId { get; }
        DateTime? ServerDate { get; }
        DateTime LocalDate { get; }
        Guid ChatId { get; }
        Guid? RelatedMessageId { get; }
        MessageType Type { get; }
        IEnumerable<INMessage> RelatedMessages { get; }
    }
}
