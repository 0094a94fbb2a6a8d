/*
 * Chat message whose payload is raw bytes in Data, read back as a chosen type through GetData<T>;
 * it links to its chat, an optional related message and a set of related messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK.Data
{
    public interface IChatMessage
    {
        Guid Id { get; }
        byte[] Data { get; }
        int CreatorId { get; }
        /// <summary>
        /// Nullable, unlike ClientDateUtc, so a message can exist without a server time.
        /// </summary>
        DateTime? ServerDateUtc { get; }
        DateTime ClientDateUtc { get; }
        Guid ChatId { get; }
        Guid? RelatedMessageId { get; }
        MessageType Type { get; }
        IReadOnlyCollection<IChatMessage> RelatedMessages { get; }
        T GetData<T>();
    }
}
