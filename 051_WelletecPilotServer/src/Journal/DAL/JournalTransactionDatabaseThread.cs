/*
 * Routes journal calls through the TransactionDatabaseThread base. The base's Write and Read
 * methods run the given delegates against a JournalDatabase, which is passed to the base and also
 * kept here for the delegates to use. A timer period of 500 and a timeout of 1000 are handed to
 * the base.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Journal.DAL
{
    internal class JournalTransactionDatabaseThread : TransactionDatabaseThread, IJournalDatabase
    {
        private const int TRANSACTION_TIMER_PERIOD = 500;
        private const int TRANSACTION_TIMER_TIMEOUT = 1000;
        
        private readonly IJournalDatabase _database;

        public JournalTransactionDatabaseThread(JournalDatabase database) 
            : base(database, TRANSACTION_TIMER_PERIOD, TRANSACTION_TIMER_TIMEOUT)
        {
            _database = database;
        }
        
        public Task AddUserActionAsync(DUserAction userAction, string[] pluginAdditional)
        {
            // The delegate blocks until the inner task finishes. The caller receives an already
            // completed task, not the inner one.
            Write(() => _database.AddUserActionAsync(userAction, pluginAdditional).GetAwaiter().GetResult());
            return Task.CompletedTask;
        }

        public List<DUserAction> GetUserActions(int? personId, EventKind[] eventKinds, DateTime? startDate,
            DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            return Read(() => _database.GetUserActions(personId, eventKinds, startDate, endDate, fromId, count,
                objectTypesIds), false);
        }

        public override void Dispose()
        {
            // The base is disposed before the wrapped database that was handed to it in the
            // constructor.
            base.Dispose();
            _database.Dispose();
        }
    }
}
