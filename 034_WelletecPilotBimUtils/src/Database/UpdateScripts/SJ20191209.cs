using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.Database.UpdateScripts
{
    class SJ20191209 : DatabaseUpdateScript
    {
        /// <summary>
        /// Adds a nullable error text column. Existing rows get NULL.
        /// </summary>
        private string Sql => "ALTER TABLE [server_operations] ADD COLUMN [error] TEXT;";
        public override int PragmaToVersion => 20191209;
        public override void UpdateJournal(SQLiteConnection journalConnection)
        {
            ExecuteSql(journalConnection, Sql);
        }
    }
}
