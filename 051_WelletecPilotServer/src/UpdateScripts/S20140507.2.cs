/*
 * Creates the databaseid table with an integer key and one GUID-declared data column; CREATE TABLE
 * without IF NOT EXISTS fails if the table already exists.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140507 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20140507;

        protected override string SQL
        {
            get
            {
                var result = @"
CREATE TABLE [databaseid] (
    [id] INTEGER PRIMARY KEY,
    [data] GUID
);
";
                return result;
            }
        }

    }
}
