using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INMessage : IProvideDto<DMessage>
    {
        Guid Id { get; }

        byte[] Data { get; }

        int CreatorId { get; }

        /// <summary>
        /// ServerDate is nullable, while LocalDate always holds a value.
        /// </summary>
        DateTime? ServerDate { get; }

        DateTime LocalDate { get; }

        Guid ChatId { get; }

        Guid? RelatedMessageId { get; }

        MessageType Type { get; }

        IEnumerable<INMessage> RelatedMessages { get; }

        /// <summary>
        /// Order number given when a message of an indexing type is stored; null otherwise.
        /// </summary>
        long? Sequence { get; }
    }
}
