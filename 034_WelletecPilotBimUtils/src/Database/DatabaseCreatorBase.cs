using log4net;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database
{
    public class DatabaseCreatorBase
    {
        protected readonly static ILog Logger = LogManager.GetLogger(typeof(DatabaseCreator));

        public DatabaseCreatorBase()
        {
            
        }

        protected void ApplySchema(string databaseScript, SQLiteConnection connection)
        {
            // One ExecuteNonQuery runs the whole script text, including every semicolon-separated
            // CREATE statement in it.
            using (var command = new SQLiteCommand(databaseScript, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }

        public bool HasSchema(SQLiteConnection connection)
        {
            // GetSchema("Tables") yields one row per table. An empty file yields zero rows.
            using (var schemaInfo = connection.GetSchema("Tables"))
            {
                return schemaInfo.Rows.Count > 0;
            }
        }

        public static long GetDatabaseVersion(SQLiteConnection connection)
        {
            using (var versionCommand = new SQLiteCommand("PRAGMA user_version", connection))
            {
                return (long)versionCommand.ExecuteScalar();
            }
        }

        public void SetDatabaseVersion(SQLiteConnection connection, int version)
        {
            using (var setVersionCommand = new SQLiteCommand(
                string.Format("PRAGMA user_version = {0};", version),
                connection))
            {
                setVersionCommand.CommandType = CommandType.Text;
                setVersionCommand.ExecuteNonQuery();
            }
        }
    }
}
