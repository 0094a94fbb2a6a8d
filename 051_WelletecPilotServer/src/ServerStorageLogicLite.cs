/*
 * Creates one server storage and one journal storage through the given factories when constructed,
 * and exposes them to the base logic through the Storage and JournalStorage overrides.
 */
using System;
using Welletec.Pilot.Server.Core;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    internal class ServerStorageLogicLite : ServerStorageLogic
    {
        public ServerStorageLogicLite(Func<IServerStorage> createStorage, Func<IJournalStorage> createJournal, IInheritableAccessApplier inheritableAccessApplier) : base(inheritableAccessApplier)
        {
            _storage = createStorage();
            _journal = createJournal();
        }

        protected override IServerStorage Storage => _storage;
        protected override IJournalStorage JournalStorage => _journal;
    }
}
