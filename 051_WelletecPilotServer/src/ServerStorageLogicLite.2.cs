/*
 * Binds ServerStorageLogic to one storage and one journal, each created once by its factory in the
 * constructor and returned by the Storage and JournalStorage overrides.
 */
using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server;

class ServerStorageLogicLite : ServerStorageLogic
{
    public ServerStorageLogicLite(Func<IServerStorage> createStorage, Func<IJournalStorage> createJournal, IInheritableAccessApplier inheritableAccessApplier) : base(inheritableAccessApplier)
    {
        _storage = createStorage();
        _journal = createJournal();
    }

    protected override IServerStorage Storage => _storage;
    protected override IJournalStorage JournalStorage => _journal;
}
