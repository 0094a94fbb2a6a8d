/*
 * Writes chat messages and their per-person state on top of IMessageStorageReader and
 * ITransactionStorage. A message can be stored plainly, with a sequence number, or without one.
 * Recipients are attached through AddMessagePersonsAsync, whose unread flag, date and mention list
 * set their first state. Sent, read and mention marks are then set per person or in bulk, and
 * chats, members and relations are updated by separate calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IMessageStorage : IMessageStorageReader, ITransactionStorage
    {
        Task AddMessageAsync(DMessage message);
        /// <summary>
        /// Stores the message with the next message sequence number and returns that number.
        /// </summary>
        Task<long> AddMessageWithSequenceAsync(DMessage message);
        Task AddMessageWithoutSequenceAsync(DMessage message);
        Task AddMessagePersonsAsync(Guid messageId, IReadOnlyCollection<int> personIds, Guid chatId, bool markAsUnread, DateTime messageDateTime, IReadOnlyCollection<int> mentionedPersonIds);
        Task SetMessagePersonsMentionAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds);
        Task SetMessagePersonSentAsync(Guid messageId, int personId);
        Task SetMessagePersonsSentAsync(Guid messageId, IReadOnlyCollection<int> personIds);
        Task SetMessagePersonReadAsync(Guid messageId, int personId);
        Task UpdateChatAsync(DChat chat);
        Task UpdateChatMemberAsync(DChatMember chatMember);
        Task UpdateChatRelationAsync(DChatRelation relation, Guid chatId);
        Task SetAllIsSentAsync(int personId, DateTime selectFromDate);
        Task SaveThirdPartyInfoAsync(string dataThirdPartyInfo, Guid messageId);
        /// <summary>
        /// readTillDate bounds which of the chat's messages are marked as read for the person.
        /// </summary>
        Task MarkAllAsReadAsync(Guid chatId, int personId, DateTime readTillDate);
    }
}
