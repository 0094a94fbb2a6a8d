using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Base for one schema update step. Each hook does nothing by default, so a script overrides
    /// only the connections it changes.
    /// </summary>
    public abstract class DatabaseUpdateScript : IDatabaseUpdateScript
    {
        public abstract int PragmaToVersion { get; }

        public virtual Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        public virtual Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            return Task.CompletedTask;
        }

        public virtual Task UpdateJournalAsync(SQLiteConnection journalConnection)
        {
            return Task.CompletedTask;
        }

        public async Task UpdatePragmaAsync(SQLiteConnection connection)
        {
            // The int is formatted into the SQL text itself, so only a number can appear in the
            // statement.
            await ExecuteSqlAsync(connection, $"PRAGMA user_version = {PragmaToVersion};");
        }

        protected async Task ExecuteSqlAsync(SQLiteConnection connection, string sql)
        {
            // A step without SQL only carries its version; SQLite cannot run an empty text.
            if (string.IsNullOrWhiteSpace(sql))
                return;
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }
        }
    }

    /// <summary>
    /// A script whose whole change is one SQL text run on the main connection.
    /// </summary>
    public abstract class DatabaseUpdateScriptSimple : DatabaseUpdateScript
    {
        protected abstract string SQL { get; }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            await ExecuteSqlAsync(connection, SQL);
        }
    }
}
