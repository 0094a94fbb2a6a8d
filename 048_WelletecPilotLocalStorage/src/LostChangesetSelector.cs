/*
 * Lists the ids in changeset_list at or above a given id, returned eagerly as a fully built list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage
{
    class LostChangesetSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _parameter;

        public LostChangesetSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT id FROM changeset_list WHERE id >= ?;" };
            _parameter = new SQLiteParameter(System.Data.DbType.Int64);

            _command.Parameters.Add(_parameter);
        }
        
        /// <summary>
        /// The given id itself is included: stored ids 3, 8 and 12 with from = 8 give 8 and 12.
        /// Their order is whatever SQLite returns, as the query has no ORDER BY, and no matches
        /// give an empty list.
        /// </summary>
        public IReadOnlyList<long> Select(long from)
        {
            _parameter.Value = from;

            using (var reader = _command.ExecuteReader())
            {
                var result = new List<long>();
                while (reader.Read())
                {
                    var id = reader.GetInt64(0);
                    result.Add(id);
                }

                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
