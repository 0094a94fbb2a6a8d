/*
 * Base classes for SQLite upgrade steps: the three update hooks do nothing unless overridden, and
 * UpdatePragmaAsync stamps the connection's user_version with the version the step reaches. The
 * simple variant runs one SQL text against the main connection.
 */
using Welletec.Pilot.Server.Core;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public abstract class DatabaseUpdateScript : IDatabaseUpdateScript
    {
        public virtual Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        public virtual Task UpdateMessagesAsync(System.Data.SQLite.SQLiteConnection connection, System.Data.SQLite.SQLiteConnection messagesConnection)
        {
            return Task.CompletedTask;
        }

        public virtual Task UpdateJournalAsync(System.Data.SQLite.SQLiteConnection journalConnection)
        {
            return Task.CompletedTask;
        }

        public async Task UpdatePragmaAsync(SQLiteConnection connection)
        {
            await ExecuteSqlAsync(connection, $"PRAGMA user_version = {PragmaToVersion};");
        }

        protected async Task ExecuteSqlAsync(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }

        public abstract int PragmaToVersion { get; }
    }

    public abstract class DatabaseUpdateScriptSimple : DatabaseUpdateScript
    {
        protected abstract string SQL { get; }

        /// <summary>
        /// The whole SQL text is sent as one command; the message and journal hooks stay no-ops.
        /// </summary>
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(SQL, connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
