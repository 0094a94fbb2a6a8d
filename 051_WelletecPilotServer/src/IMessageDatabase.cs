using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.DataModifier.Messages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
  /// <summary>
  /// Provide access to messages storage.
  /// </summary>
  public interface IMessageDatabase : IDisposable
  {
    /// <summary>
    /// Search over stored messages.
    /// </summary>
    IMessageSearch MessageSearch { get;}
    
    /// <summary>
    /// Get Id of the last message wrote into database
    /// </summary>
    Guid LastWroteMessageId { get; }

    /// <summary>
    /// Keeps the message search index in line with what is written here.
    /// </summary>
    IServerSearchIndexUpdater ServerSearchIndexUpdater { get; }

    /// <summary>
    /// The pool of message storage connections used by this database.
    /// </summary>
    IMessagesStoragePool StoragePool { get; }

    /// <summary>
    /// Save incoming message to the storage.
    /// </summary>
    /// <param name="message">- Message to save</param>
    /// <returns>Wrote message info</returns>
    Task<MessageProcessResult> AddMessageAsync(INMessage message);
    
    /// <summary>
    /// Saves notified person ids, persons who was notified about message
    /// </summary>
    /// <param name="messageId">Id of message</param>
    /// <param name="notifiedPersons">persons Ids, who was notified about message</param>
    Task UpdateNotifiedPersonAsync(Guid messageId, IEnumerable<int> notifiedPersons);

    /// <summary>
    /// Get chats with metadata of last message into
    /// </summary>
    /// <param name="personId">Session person id</param>
    /// <param name="fromDateTimeServer">Date to select chats from</param>
    /// <param name="topN">Load n top chats sorted by last messages date</param>
    /// <returns>List of chats</returns>
    Task<List<NotifiableDChatInfo>> GetChatsAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer,
      int topN, bool skipObjectRelated = true);

    /// <summary>
    /// Looks up one chat by id as seen by personId.
    /// </summary>
    Task<NotifiableDChatInfo> GetChatAsync(int personId, Guid chatId);

    /// <summary>
    /// Takes two person ids: the other member and the session user.
    /// </summary>
    Task<DChatInfo> GetPersonalChatAsync(int personId, int currentPersonId);
    
    /// <summary>
    /// Get number of messages of particularly chat
    /// </summary>
    /// <param name="chatId">Id of chat from where messages will be taken</param>
    /// <param name="dateFromUtc">Start date of messages search</param>
    /// <param name="dateToUtc">End date of messages search</param>
    /// <param name="personId">Id of desired message's author</param>
    /// <returns>Number of messages</returns>
    Task<int> GetMessagesNumberAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId = null, MessageType? type = null);

    /// <summary>
    /// Get all chat messages with metadata
    /// </summary>
    /// <param name="personId">Session person id</param>
    /// <param name="chatId">Chat id</param>
    /// <param name="dateFromUtc">Date to select messages from</param>
    /// <param name="dateToUtc">Date to select messages to</param>
    /// <param name="maxCount">Messages to select and load</param>
    /// <param name="descendingOrder">Sort order</param>
    Task<List<DMessage>> GetMessagesAsync(int personId, Guid chatId, DateTime dateFromUtc,
      DateTime dateToUtc, int maxCount, bool descendingOrder = true);

    /// <summary>
    /// Get chat creation message
    /// </summary>
    /// <param name="chatId">Chat id</param>
    /// <param name="personId">Session person id</param>
    /// <returns>
    /// Chat creation message if exists, else null. 
    /// </returns>
    Task<DMessage> GetChatCreationMessageAsync(Guid chatId, int personId);

    /// <summary>
    /// Returns only the member ids, where GetChatMembersAsync returns full member records.
    /// </summary>
    Task<List<int>> GetChatMembersIdsAsync(Guid chatId);

    /// <summary>
    /// By default deleted members and viewers are left out; set the flags to include them.
    /// </summary>
    Task<List<DChatMember>> GetChatMembersAsync(Guid chatId, bool withDeleted = false, bool withViewers = false);

    /// <summary>
    /// Takes a start date, so it returns the members as of changes since fromDateUtc.
    /// </summary>
    Task<List<DChatMember>> GetChatMembersAsync(int personId, Guid chatId, DateTime fromDateUtc);

    /// <summary>
    /// Retrieves messages that have not been sent in the specified chats.
    /// </summary>
    /// <param name="personId">The person identifier.</param>
    /// <param name="selectFromDate">The start date for selecting unsent messages.</param>
    /// <returns>A list of tuples containing DMessage and DChatMember objects.</returns>
    Task<List<(DMessage message, DChatMember member)>> GetUnsentMessagesAsync(int personId, DateTime selectFromDate);

    /// <summary>
    /// Sets the IsSent flag to true for a message.
    /// </summary>
    /// <param name="messageId">The message identifier.</param>
    /// <param name="personId">User id</param>
    Task SetIsSentAsync(Guid messageId, int personId);

    /// <summary>
    /// Checks a message before it is stored.
    /// </summary>
    Task ValidateAsync(INMessage message);

    /// <summary>
    /// Sets the IsSent flag to true for all unsent messages in chats that are not muted.
    /// </summary>
    /// <param name="personId">The person identifier.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task SetAllIsSentAsync(int personId, DateTime toDate);

    /// <summary>
    /// Queues the same work as SetAllIsSentAsync and returns without waiting for it.
    /// </summary>
    void EnqueueSetAllIsSent(int personId, DateTime toDate);

    /// <summary>
    /// Retrieves the last unread message in the specified chat.
    /// </summary>
    /// <param name="chatId">The chat identifier.</param>
    /// <returns>The last unread message for the specified chat, or null if there are no unread messages.</returns>
    Task<DMessage> GetLastUnreadMessageAsync(Guid chatId, int personId);

    /// <summary>
    /// Gets messages with attachments included of chat for given period 
    /// </summary>
    /// <param name="personId">Session person id</param>
    /// <param name="chatId">Chat id to select messages from</param>
    /// <param name="fromServerDateUtc">Date to select messages from</param>
    /// <param name="toServerDateUtc">Date to select messages to</param>
    /// <param name="pageSize">Max number of result rows</param>
    /// <param name="descendingOrder">Sort order</param>
    Task<List<DMessage>> GetMessagesWithAttachmentsAsync(int personId, Guid chatId, DateTime fromServerDateUtc,
      DateTime toServerDateUtc, int pageSize, bool descendingOrder = true);

    /// <summary>
    /// Finds the chats tied to an object, filtered by the relation type.
    /// </summary>
    Task<List<NotifiableDChatInfo>> GetRelatedChatsAsync(int personId, Guid objectId, ChatRelationType type);

    /// <summary>
    /// Sends messages set off by the given message through the messages backend.
    /// </summary>
    Task SendInitiatedMessagesAsync(INMessage message, IMessagesBackendAsync backend);

    /// <summary>
    /// Finds a message by its third-party info string.
    /// </summary>
    Task<DMessage> SelectThirdPartyMessageAsync(string thirdPartyInfo, int personId);

    /// <summary>
    /// Takes personId, so the message is read as that user sees it.
    /// </summary>
    Task<DMessage> GetMessageAsync(Guid messageId, int personId);

    /// <summary>
    /// Looks up a message by id alone, with no person to read it as.
    /// </summary>
    Task<DMessage> FindMessageAsync(Guid messageId);
    
    /// <summary>
    /// Checks that the person may read the chat.
    /// </summary>
    Task ValidateReadAccessAsync(int personId, Guid chatId);
  }
}
