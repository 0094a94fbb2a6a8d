/*
 * Creates the organisationunits table that OrganizationUnitUpdaterOld writes to; INTEGER PRIMARY
 * KEY makes id SQLite's rowid alias, and data holds the serialised unit.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20131127 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20131127;

        protected override string SQL
        {
            get
            {
                var result = @"
CREATE TABLE [organisationunits] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);
";
                return result;
            }
        }

    }
}
