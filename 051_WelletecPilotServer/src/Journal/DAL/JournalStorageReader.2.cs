/*
 * Provides the read side of the journal. The constructor opens one SQLite connection for the file,
 * read-only or writable as the caller requests. Queries go through a pool of UserActionSelector
 * instances, each built by the factory on that one connection. Derived classes reuse the protected
 * connection for writing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public class JournalStorageReader : IJournalStorageReader
    {
        protected readonly SQLiteConnection _connection;
        private readonly ReadCommandPool<UserActionSelector> _userActionSelector;

        public JournalStorageReader(string fileName, bool readOnly)
        {
            _connection = new DatabaseConnector().Connect(fileName, readOnly);
            _userActionSelector = new ReadCommandPool<UserActionSelector>(() => new UserActionSelector(_connection));
        }

        public Task<List<DUserAction>> GetUserActionsAsync(int? personId, EventKind[] eventKinds, DateTime? startDate, DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            // The query runs synchronously on the calling thread, and the finished list is wrapped
            // in an already completed task.
            return Task.FromResult(_userActionSelector.ReadList(x => x.Select(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds)).AsList());
        }

        public virtual void Dispose()
        {
            // Takes the same connection lock as BackupDatabase in the derived class, so disposal
            // waits for a backup that is already running. The connection is disposed before the
            // pooled commands.
            lock (_connection)
            {
                _connection.Dispose();
                _userActionSelector.Dispose();
            }
        }
    }
}
