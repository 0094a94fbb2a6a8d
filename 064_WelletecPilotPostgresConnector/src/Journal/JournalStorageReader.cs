/*
 * Reads journal user actions from PostgreSQL through a shared NpgsqlDataSource. Each query opens a
 * short-lived connection and passes the filters unchanged to UserActionSelector. The async method
 * runs the same blocking query and wraps its result in a completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.Journal
{
    public class JournalStorageReader : IJournalStorageReader
    {
        /// <summary>
        /// Protected so that JournalStorage can create its own connections from the same source.
        /// </summary>
        protected readonly NpgsqlDataSource _dataSource;

        public JournalStorageReader(NpgsqlDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        /// <summary>
        /// There is nothing to release here because connections live only for one call and the data
        /// source, which is passed in, is not disposed.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public List<DUserAction> GetUserActions(int? personId, EventKind[] eventKinds, DateTime? startDate, 
            DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            using (var conn = _dataSource.CreateConnection())
            {
                conn.Open();
                using (var userActionSelector = new UserActionSelector(conn))
                {
                    var userActions = userActionSelector.Select(personId, eventKinds, startDate, 
                        endDate, fromId, count, objectTypesIds);
                    return userActions;
                }
            }
        }

        public Task<List<DUserAction>> GetUserActionsAsync(int? personId, EventKind[] eventKinds, DateTime? startDate,
            DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            // The caller waits until the query finishes, and any exception is thrown directly
            // instead of being placed on the returned task.
            return Task.FromResult(GetUserActions(personId, eventKinds, startDate, endDate, fromId, count, objectTypesIds));
        }
    }
}
