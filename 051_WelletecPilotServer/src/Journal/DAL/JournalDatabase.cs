/*
 * Adapts an IJournalStorage to the journal contract and to transactional use. Reads and writes go
 * straight to the storage. The storage is owned here, so disposing this object also disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public class JournalDatabase : IJournalDatabase, ITransactionDatabase
    {
        private readonly IJournalStorage _storage;

        public JournalDatabase(IJournalStorage storage)
        {
            _storage = storage;
        }
        
        public void Dispose()
        {
            _storage.Dispose();
        }

        /// <summary>
        /// There is no await in this method, so the write runs synchronously and the returned task
        /// has already finished.
        /// </summary>
        public async Task AddUserActionAsync(DUserAction userAction, string[] pluginAdditional)
        {
            // A null array throws here, and an empty one leaves PluginAdditional unchanged.
            // Example: {"a","b"} is stored as "a" and "b" on separate lines.
            if (pluginAdditional.Any())
                userAction.PluginAdditional = string.Join(Environment.NewLine, pluginAdditional);
            _storage.AddUserAction(userAction);
        }

        public List<DUserAction> GetUserActions(int? personId, EventKind[] eventKinds, DateTime? startDate, 
            DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            return _storage.GetUserActions(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds);
        }

        public IDisposable BeginTransaction()
        {
            return new TransactionCommitOnDisposeWrapper(_storage.BeginTransaction());
        }
    }
}
