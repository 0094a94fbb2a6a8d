/*
 * Builds a storage pool for one message database file, supplying factories for new readers, new
 * writable storages and the one shared journal.
 */
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class MessagesStoragePool : StoragePool<IMessageStorageReader, IMessageStorage, IJournalStorage>, IMessagesStoragePool
    {
        /// <summary>
        /// Every reader or storage request opens a fresh object on fileName, while the journal
        /// factory always returns the same instance.
        /// </summary>
        public MessagesStoragePool(string fileName, IJournalStorage messageJournal, int? writeLockTimeoutSeconds)
            : base(() => new MessagesStorageReader(fileName, true), () => new MessagesStorage(fileName), () => messageJournal, writeLockTimeoutSeconds)
        {
        }
    }
}
