/*
 * Disposable read side of message storage for indexing. It offers text messages paged by long
 * limit and offset with their total count, a single lookup by id, and related messages that can be
 * filtered by type.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.Messages
{
    interface IIndexingMessageStorageReader : IDisposable
    {
        List<DMessage> GetAllTextMessages(long limit, long offset);
        long GetAllTextMessagesCount();
        INMessage SelectMessage(Guid messageId);
        List<DMessage> LoadRelatedMessages(Guid messageId, MessageType? type = null);
    }
}
