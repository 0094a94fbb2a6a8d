using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database
{
    public abstract class DatabaseUpdateScript
    {
        public abstract int PragmaToVersion { get; }

        // --- модель ---
        public virtual void UpdateModelPart(SQLiteConnection connection)
        {
        }

        // --- журнал ---
        public virtual void UpdateJournal(SQLiteConnection journalConnection)
        {
        }

        // --- солид ---
        public virtual void UpdateSolidStorage(SQLiteConnection storageConnection)
        {
        }

        /// <summary>
        /// Runs after the storage hook, so the new version is recorded only once the hook has
        /// finished.
        /// </summary>
        public void UpdatePragma(SQLiteConnection connection)
        {
            ExecuteSql(connection, string.Format("PRAGMA user_version = {0};", PragmaToVersion));
        }

        protected void ExecuteSql(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }
    }
}
