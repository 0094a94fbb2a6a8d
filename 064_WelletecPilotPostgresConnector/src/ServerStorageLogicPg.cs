/*
 * Binds the shared ServerStorageLogic to the PostgreSQL storage, which serves as both the
 * IServerStorage and the IJournalStorage that the base class reaches through its overridden
 * properties.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    partial class ServerStorageLogicPg : ServerStorageLogic, IJournalStorage
    {
        public ServerStorageLogicPg(ServerStoragePg storage, IInheritableAccessApplier inheritableAccessApplier)
            : base(inheritableAccessApplier)
        {
            _storage = storage;
            _journal = storage;
        }

        protected override IServerStorage Storage => _storage;

        protected override IJournalStorage JournalStorage => _journal;

        /// <summary>
        /// The explicit interface member forwards to the base class's AddUserActionAsync and
        /// exposes it through IJournalStorage.
        /// </summary>
        Task IJournalStorage.AddUserActionAsync(DUserAction userAction)
        {
            return base.AddUserActionAsync(userAction);
        }
    }
}
