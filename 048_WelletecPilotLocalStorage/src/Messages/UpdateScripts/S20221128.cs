/*
 * For version 20221128, PreUpdate runs the class's own Script text to add the database_variables
 * table, with a GUID id and a last_message_date. IF NOT EXISTS keeps a rerun from failing when the
 * table is already there.
 */
using Welletec.Pilot.LocalStorage.UpdateScripts;
using System.Data.SQLite;
using System.Data;

namespace Welletec.Pilot.LocalStorage.Messages.UpdateScripts
{
    class S20221128 : UpdateDatabaseScript
    {
		public override long Version => 20221128;

        protected override string Script => @"
        CREATE TABLE IF NOT EXISTS [database_variables] ( [id] GUID PRIMARY KEY,
            [last_message_date] DATETIME
        );";

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(Script, connection))
            {
                command.CommandType = CommandType.Text;
                command.ExecuteNonQuery();
            }
        }
    }
}
