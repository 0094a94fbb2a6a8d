/*
 * Builds the SQLite storage pool. Each reader call opens a new ServerStorageReader on the file,
 * and each writer call wraps a new ServerStorage in ServerStorageLogicLite, while all of them
 * share the one journal passed in.
 */
using Welletec.Pilot.Server.Core;


namespace Welletec.Pilot.Server;

class ServerStoragePool : StoragePool<IServerStorageReader, IServerStorage, IJournalStorage>, IServerStoragePool
{
    public ServerStoragePool(string filename, IJournalStorage journalStorage, IInheritableAccessApplier inheritableAccessApplier, int? writeLockTimeoutSeconds = null)
        : base(() => new ServerStorageReader(filename, journalStorage),
            () => new ServerStorageLogicLite(() => new ServerStorage(filename, journalStorage), () => journalStorage, inheritableAccessApplier),
            () => journalStorage, writeLockTimeoutSeconds)
    {
    }
}
