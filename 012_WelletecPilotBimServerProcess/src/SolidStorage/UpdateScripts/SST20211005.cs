/*
 * Update script that adds a placements BLOB column to solids and reports 20211005 as the version
 * it moves the database to.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.BimServer.Process.SolidStorage.UpdateScripts
{
    internal class SST20211005 : BimUtils.Database.DatabaseUpdateScript
    {
        private string Sql => $"ALTER TABLE [solids] ADD COLUMN [placements] BLOB;";

        public override int PragmaToVersion => 20211005;

        public override void UpdateSolidStorage(SQLiteConnection connection)
        {
            ExecuteSql(connection, Sql);
        }
    }
}
