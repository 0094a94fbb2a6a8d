/*
 * Counts all rows in the messages table with one command built on the caller's connection, which
 * can be reused across Select calls until Dispose.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.Messages
{
    internal class AllMessagesCountSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public AllMessagesCountSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"select count(*) from [messages]"
            };
        }

        public long Select()
        {
            using (SQLiteDataReader reader = _command.ExecuteReader())
            {
                // count(*) returns exactly one row, 0 on an empty table, so the result of Read
                // needs no check.
                reader.Read();
                return reader.GetInt64(0);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
