/*
 * Stores chat and message data in one SQLite file through a single connection that this class
 * owns. The constructor builds one updater object per kind of write, all on that connection, and
 * each public write method forwards its arguments to one of them. Reads come from the base reader,
 * which is handed the same connection through AsConnectionPool. Transactions are also opened on
 * that connection, so writes made while one is open share it. Dispose releases the updaters first,
 * then the connection, then the base reader.
 */
using System.Data;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System.Threading.Tasks;
using DChat = Welletec.Pilot.DataClasses.DChat;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;

namespace Welletec.Pilot.Server;

public class MessagesStorage : MessagesStorageReader, IMessageStorage
{
    /// <summary>
    /// Shared by every updater, the base reader and any transaction started here; it is disposed
    /// after all updaters in Dispose.
    /// </summary>
    private readonly SQLiteConnection _connection;
    private readonly Messages.ChatUpdater _chatUpdater; 
    private readonly Messages.MessageWithSequenceUpdater _messageWithSequenceUpdater;
    private readonly Messages.MessageWithoutSequenceUpdater _messageWithoutSequenceUpdater;
    private readonly Messages.ChatMemberUpdater _chatMemberUpdater;
    private readonly Messages.MessagePersonUpdater _messagePersonUpdater;
    private readonly Messages.MessagePersonMentionUpdater _messagePersonMentionUpdater;
    private readonly Messages.MessageIsSentStatusUpdater _messageIsSentStatusUpdater;
    private readonly Messages.MessageAllIsSentStatusUpdater _messageAllIsSentStatusUpdater;
    private readonly Messages.MessageIsReadStatusUpdater _messageIsReadStatusUpdater;
    private readonly Messages.ChatRelationUpdater _chatRelationUpdater;
    private readonly Messages.ThirdPartyInserter _thirdPartyInserter;
    private readonly Messages.MessageReadUpdater _messageReadUpdater;

    /// <summary>
    /// The connection is opened before the private constructor runs, so every updater is built on
    /// an already opened connection.
    /// </summary>
    public MessagesStorage(string fileName) : this(CreateConnection(fileName))
    {
    }

    /// <summary>
    /// Handing the base class this same connection means reader queries and writes go through one
    /// SQLite connection, not two.
    /// </summary>
    private MessagesStorage(SQLiteConnection connection) : base(connection.AsConnectionPool())
    {
        _connection = connection;
        _messageWithSequenceUpdater = new Messages.MessageWithSequenceUpdater(_connection);
        _messageWithoutSequenceUpdater = new Messages.MessageWithoutSequenceUpdater(_connection);
        _chatUpdater = new Messages.ChatUpdater(_connection);
        _chatMemberUpdater = new Messages.ChatMemberUpdater(_connection);
        _messagePersonUpdater = new Messages.MessagePersonUpdater(_connection);
        _messagePersonMentionUpdater = new Messages.MessagePersonMentionUpdater(_connection);
        _messageIsSentStatusUpdater = new Messages.MessageIsSentStatusUpdater(_connection);
        _messageIsReadStatusUpdater = new Messages.MessageIsReadStatusUpdater(_connection);
        _chatRelationUpdater = new Messages.ChatRelationUpdater(_connection);
        _messageAllIsSentStatusUpdater = new Messages.MessageAllIsSentStatusUpdater(_connection);
        _messageReadUpdater = new Messages.MessageReadUpdater(_connection);
        _thirdPartyInserter = new Messages.ThirdPartyInserter(_connection);
    }

    /// <summary>
    /// Updaters are disposed before the connection they were built on, and the base reader last, so
    /// none of them outlives the connection it uses.
    /// </summary>
    public override void Dispose()
    {
        _chatUpdater.Dispose();
        _messageWithSequenceUpdater.Dispose();
        _messageWithoutSequenceUpdater.Dispose();
        _chatMemberUpdater.Dispose();
        _messagePersonUpdater.Dispose();
        _messagePersonMentionUpdater.Dispose();
        _messageIsSentStatusUpdater.Dispose();
        _messageIsReadStatusUpdater.Dispose();
        _chatRelationUpdater.Dispose();
        _messageAllIsSentStatusUpdater.Dispose();
        _thirdPartyInserter.Dispose();
        _messageReadUpdater.Dispose();
        _connection.Dispose();
        base.Dispose();
    }

    public async Task UpdateChatAsync(DChat chat)
    {
        await _chatUpdater.ExecuteAsync(chat);
    }

    /// <summary>
    /// Messages of an indexing type get the next sequence number, which is written back onto the
    /// message; all others are stored without one.
    /// </summary>
    public async Task AddMessageAsync(DMessage message)
    {
        if (MessageTypeHelper.IndexingTypes.Contains(message.Type))
            message.Sequence = await AddMessageWithSequenceAsync(message);
        else
            await AddMessageWithoutSequenceAsync(message);
    }

    /// <summary>
    /// Returns the value produced by the sequence updater; AddMessageAsync writes that value onto
    /// message.Sequence.
    /// </summary>
    public async Task<long> AddMessageWithSequenceAsync(DMessage message)
    {
        return await _messageWithSequenceUpdater.ExecuteAsync(message);
    }

    public async Task AddMessageWithoutSequenceAsync(DMessage message)
    {
        await _messageWithoutSequenceUpdater.ExecuteAsync(message);
    }

    /// <summary>
    /// Writes one row per person, one after another, and an empty personIds writes nothing. The
    /// mention flag is true only when mentionedPersonIds is not null and contains that person: with
    /// personIds {1, 2} and mentioned {2}, person 1 gets false and person 2 gets true, and a null
    /// mention list gives false for everyone.
    /// </summary>
    public async Task AddMessagePersonsAsync(
        Guid messageId,
        IReadOnlyCollection<int> personIds,
        Guid chatId,
        bool markAsUnread,
        DateTime messageDateTime,
        IReadOnlyCollection<int> mentionedPersonIds)
    {
        foreach (var personId in personIds)
        {
            await _messagePersonUpdater.UpdateAsync(personId, messageId, chatId, markAsUnread, messageDateTime,
                mentionedPersonIds?.Contains(personId) == true);
        }
    }

    public async Task SetMessagePersonsMentionAsync(Guid messageId, IReadOnlyCollection<int> mentionedPersonIds)
    {
        await _messagePersonMentionUpdater.ExecuteAsync(messageId, mentionedPersonIds);
    }

    public async Task SetMessagePersonSentAsync(Guid messageId, int personId)
    {
        await _messageIsSentStatusUpdater.ExecuteAsync(personId, messageId);
    }

    /// <summary>
    /// Awaits each person in turn through the same sent-status updater used for a single person; an
    /// empty collection does nothing.
    /// </summary>
    public async Task SetMessagePersonsSentAsync(Guid messageId, IReadOnlyCollection<int> personIds)
    {
        foreach (var personId in personIds)
            await _messageIsSentStatusUpdater.ExecuteAsync(personId, messageId);
    }

    public async Task SetMessagePersonReadAsync(Guid messageId, int personId)
    {
        await _messageIsReadStatusUpdater.ExecuteAsync(personId, messageId);
    }

    public async Task UpdateChatRelationAsync(DChatRelation relation, Guid chatId)
    {
        await _chatRelationUpdater.ExecuteAsync(relation, chatId);
    }

    public async Task SetAllIsSentAsync(int personId, DateTime toDate)
    {
        await _messageAllIsSentStatusUpdater.ExecuteAsync(personId, toDate);
    }

    public async Task SaveThirdPartyInfoAsync(string messageDataThirdPartyInfo, Guid messageId)
    {
        await _thirdPartyInserter.ExecuteAsync(messageId, messageDataThirdPartyInfo);
    }

    public async Task MarkAllAsReadAsync(Guid chatId, int personId, DateTime readTillDate)
    {
        await _messageReadUpdater.ExecuteAsync(chatId, personId, readTillDate);
    }

    /// <summary>
    /// Stamps the caller's object with the current UTC time before the write, so the stored row and
    /// the passed object carry the same update time.
    /// </summary>
    public async Task UpdateChatMemberAsync(DChatMember chatMember)
    {
        chatMember.DateUpdatedUtc = DateTime.UtcNow;
        await _chatMemberUpdater.UpdateAsync(chatMember);
    }

    /// <summary>
    /// Starts a read-committed transaction on the shared connection and wraps it in
    /// SqliteTransaction.
    /// </summary>
    public ITransaction BeginTransaction()
    {
        return new SqliteTransaction(_connection.BeginTransaction(IsolationLevel.ReadCommitted));
    }

    /// <summary>
    /// The transaction is started synchronously and returned as an already completed task.
    /// </summary>
    public Task<ITransaction> BeginTransactionAsync()
    {
        return Task.FromResult((ITransaction)new SqliteTransaction(
            _connection.BeginTransaction(IsolationLevel.ReadCommitted)));
    }

    /// <summary>
    /// Static because it runs in the constructor chain, before any instance exists.
    /// </summary>
    private static SQLiteConnection CreateConnection(string filePath)
        => new DatabaseConnector().Connect(filePath, false);
}
