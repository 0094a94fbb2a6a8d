/*
 * Creates, on the connection passed in, a two-column table named by the caller, with key and value
 * forming a joint primary key so each pair is stored once.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.Server
{
    class IndexCreator : IDisposable
    {
        private readonly SQLiteConnection _connection;

        public IndexCreator(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public void Create(string indx)
        {
            using (var cmd = new SQLiteCommand(_connection))
            {
                // Doubling quotes keeps the name inside the quoted identifier.
                var tableName = indx?.Replace("\"", "\"\"");
                cmd.CommandText = $"CREATE TABLE IF NOT EXISTS \"{tableName}\" ([key] NOT NULL, [value] NOT NULL, PRIMARY KEY ([key], [value]))";
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        { }
    }
}
