using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database.UpdateScripts
{
    class SJ20260312 : DatabaseUpdateScript
    {
        /// <summary>
        /// Adds a nullable date_started timestamp column. Existing rows keep NULL until they are
        /// written again.
        /// </summary>
        private string Sql => "ALTER TABLE [server_operations] ADD COLUMN [date_started] TIMESTAMP DATETIME;";
        /// <summary>
        /// This is the highest script number shown, so the journal is current only once it has run.
        /// </summary>
        public override int PragmaToVersion => 20260312;
        public override void UpdateJournal(SQLiteConnection journalConnection)
        {
            ExecuteSql(journalConnection, Sql);
        }
    }
}
