/*
 * Read side of the journal. It opens one SQLite connection to the given file, read-only if asked,
 * and serves user-action queries through a pool of UserActionSelector instances that all share
 * that connection. Queries run synchronously and are returned as completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public class JournalStorageReader : IJournalStorageReader
    {
        protected readonly SQLiteConnection _connection;
        private readonly ReadCommandPool<UserActionSelector> _userActionSelector;

        public JournalStorageReader(string fileName, bool readOnly)
        {
            _connection = new DatabaseConnector().Connect(fileName, readOnly);

            // The factory captures the shared connection, so every pooled selector issues its
            // commands on it.
            _userActionSelector = new ReadCommandPool<UserActionSelector>(() => new UserActionSelector(_connection));
        }

        public Task<List<DUserAction>> GetUserActionsAsync(
            int? personId,
            EventKind[] eventKinds,
            DateTime? startDate,
            DateTime? endDate,
            ulong? fromId, 
            int count,
            int[] objectTypesIds)
        {
            return Task.FromResult(_userActionSelector.ReadList(x => x.Select(
                personId,
                eventKinds,
                startDate,
                endDate,
                fromId ,
                count,
                objectTypesIds)).ToList());
        }

        public virtual void Dispose()
        {
            // This is the same lock object as in JournalStorage.BackupDatabase, so disposal does
            // not overlap a running backup.
            lock (_connection)
            {
                _connection.Dispose();
                _userActionSelector.Dispose();
            }
        }
    }
}
