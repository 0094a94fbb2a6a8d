/*
 * Disposable read side of chat storage. It loads a person's chats within a server time window,
 * along with single and personal chats. It counts and pages messages by chat or by time range, and
 * it looks up members, related and unsent messages, and messages found by third-party info. The
 * sequence queries let a caller follow messages in order: GetLastMessageSequenceAsync gives the
 * current end, and the range and date-bound calls fetch what lies between.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IMessageStorageReader : IDisposable
    {
        /// <summary>
        /// topN caps how many chats come back; the window bounds are server times.
        /// </summary>
        Task<List<NotifiableDChatInfo>> LoadChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated);
        Task<NotifiableDChatInfo> LoadChatAsync(Guid chatId, int personId);
        Task<DChatInfo> LoadPersonalChatAsync(int personId, int currentPersonId);
        Task<int> GetMessagesCountAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, MessageType? type = null);
        Task<List<DMessage>> GetMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount);
        Task<List<DMessage>> GetTextMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount);
        /// <summary>
        /// Unlike the range overloads above, this one is scoped to one chat and returns newest
        /// first unless descendingOrder is set false.
        /// </summary>
        Task<List<DMessage>> GetMessagesAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder = true);
        /// <summary>
        /// Pages over all text messages by limit and offset, and can be cancelled.
        /// </summary>
        Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset, System.Threading.CancellationToken ct);

        Task<List<(DMessage, DChatMember)>> GetUnsentMessagesAsync(int personId, DateTime fromDate);
        Task<DChat> SelectChatAsync(Guid id);
        Task<long> GetAllMessagesCountAsync();
        Task<long> GetLastMessageSequenceAsync();
        /// <summary>
        /// Text messages with sequences in (fromExclusive, toInclusive], at most maxCount.
        /// </summary>
        Task<IReadOnlyList<DMessage>> GetTextMessagesBySequenceAsync(long fromExclusive, long toInclusive, int maxCount);
        /// <summary>
        /// The highest sequence of the messages whose server date is up to upToUtc.
        /// </summary>
        Task<long> GetMaxSequenceUpToServerDateAsync(DateTime upToUtc);
        /// <summary>
        /// This overload returns full member records from fromDateUtc on; deleted members and
        /// viewers are included only when their flags are set.
        /// </summary>
        Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, DateTime fromDateUtc, bool withDeleted = false, bool withViewers = false);
        /// <summary>
        /// This overload returns integer ids instead of member records.
        /// </summary>
        Task<List<int>> GetChatMembersAsync(Guid chatId);
        Task<List<DMessage>> GetRelatedMessagesAsync(Guid messageId);
        Task<DChatMember> GetChatMemberAsync(Guid chatId, int personId);
        Task<DMessage> GetLastUnreadMessageAsync(Guid chatId, int personId);
        Task<DMessage> GetChatCreationMessageAsync(Guid chatId);
        Task<List<DMessage>> GetMessagesWithAttachmentsAsync(Guid chatId,
            DateTime fromServerDateUtc,
            DateTime toServerDateUtc,
            int pageSize,
            bool descendingOrder = true);
        Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type);
        Task<bool> CheckIfUserInChatAsync(int personId, Guid chatId);
        Task<DMessage> LoadMessageAsync(Guid messageId);
        Task<Guid> SelectThirdPartyMessageAsync(string thirdPartyInfo);
        /// <summary>
        /// With a person id, SelectChatAsync returns that person's DPersonChat; the overload above
        /// returns the plain DChat.
        /// </summary>
        Task<DPersonChat> SelectChatAsync(Guid chatId, int personId);
    }
}
