namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Pool of one database's chat and message storage: a shared reader and writers lent for one
    /// action. Message writes are not journalled, so a pool may refuse the journal-writer calls.
    /// </summary>
    public interface IMessagesStoragePool : IStoragePool<IMessageStorageReader, IMessageStorage, IJournalStorage>
    {
    }
}
