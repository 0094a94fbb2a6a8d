/*
 * Builds a storage pool over one database file whose factories create a MessagesStorageReader or a
 * MessagesStorage per call, while the journal factory always returns the single instance passed
 * in.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server;

internal class MessagesStoragePool : StoragePool<IMessageStorageReader, IMessageStorage, IJournalStorage>,
    IMessagesStoragePool
{
    /// <summary>
    /// The optional write lock timeout is handed to the base pool unchanged.
    /// </summary>
    public MessagesStoragePool(string fileName, IJournalStorage messageJournal, int? writeLockTimeoutSeconds) :
        base(() => new MessagesStorageReader(fileName, true),
            () => new MessagesStorage(fileName),
            () => messageJournal,
            writeLockTimeoutSeconds)
    {
    }
}
