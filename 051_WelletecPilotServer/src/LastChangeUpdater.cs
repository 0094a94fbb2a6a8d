/*
 * Moves an object's last_change marker forward under optimistic concurrency. The UPDATE only
 * matches when the stored last_change still equals the value the caller last saw, and a miss is
 * reported as ConcurrentObjectChangeException.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class LastChangeUpdater : DisposableCommandBase
    {
        private readonly SQLiteConnection _connection;
        private const string COMMAND = "UPDATE objects set last_change = @last_change WHERE id = @id and last_change = @prev_change";
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramLastChange;
        private readonly SQLiteParameter _paramPrevChange;

        public LastChangeUpdater(SQLiteConnection connection)
            : base(connection, COMMAND)
        {
            _connection = connection;

            _paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramLastChange = new SQLiteParameter { DbType = DbType.Int64, ParameterName = "@last_change" };
            _paramPrevChange = new SQLiteParameter { DbType = DbType.Int64, ParameterName = "@prev_change" };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramLastChange);
            _command.Parameters.Add(_paramPrevChange);
        }

        /// <summary>
        /// Example: with stored last_change 41, previousChange 41 and lastChangeId 42, one row
        /// changes. If another writer has already set 42, the WHERE matches nothing.
        /// </summary>
        public async Task UpdateAsync(Guid id, long lastChangeId, long previousChange)
        {
            _paramId.Value = id;
            _paramLastChange.Value = lastChangeId;
            _paramPrevChange.Value = previousChange;

            using (var selector = new ObjectSelector(_connection.AsConnectionPool()))
            {
                await selector.SelectAsync(id);
            }

            await _command.ExecuteNonQueryAsync();
            
            // Changes counts the rows hit by the last statement. Zero therefore covers both a
            // stale previousChange and an id that has no row.
            if (_command.Connection.Changes == 0)
            {
                throw new ConcurrentObjectChangeException();
            }
        }
    }
}
