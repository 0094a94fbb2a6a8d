using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database.UpdateScripts
{
    class SJ20201013 : DatabaseUpdateScript
    {
        /// <summary>
        /// Adds a nullable settings_source column with GUID affinity. Existing rows get NULL.
        /// </summary>
        private string Sql => "ALTER TABLE [server_operations] ADD COLUMN [settings_source] GUID;";
        /// <summary>
        /// Scripts must step forward in this number, so this one sits after 20191209.
        /// </summary>
        public override int PragmaToVersion => 20201013;
        public override void UpdateJournal(SQLiteConnection journalConnection)
        {
            ExecuteSql(journalConnection, Sql);
        }
    }
}
