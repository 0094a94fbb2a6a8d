/*
 * Reads every id in the awaiting_for_commit table through one SQLite command, which is built once
 * in the constructor and reused by each Select call. Disposing the selector disposes that command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.Cache
{
    class AwaitingForCommitSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public AwaitingForCommitSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT id FROM [awaiting_for_commit]"
            };
        }

        /// <summary>
        /// This is a lazy iterator. The query runs only when enumeration starts, and the reader
        /// stays open until the enumeration ends or is disposed.
        /// </summary>
        public IEnumerable<Guid> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return reader.GetGuid(0);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
