/*
 * Counts all rows in the messages table with one SQLite command, built once on the given
 * connection and reused by each call until Dispose releases it.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    public class AllMessagesCountSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public AllMessagesCountSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT COUNT(*) FROM [messages]"
            };
        }

        public async Task<long> SelectAsync()
        {
            using (DbDataReader reader = await _command.ExecuteReaderAsync())
            {
                // COUNT(*) returns exactly one row even for an empty table, so the read result is
                // not checked and an empty table gives 0.
                await reader.ReadAsync();
                return reader.GetInt64(0);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
