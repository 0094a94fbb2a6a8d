/*
 * Creates the databaseid table, holding an integer primary key id and a GUID data value.
 */
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140507 : DatabaseUpdateScriptSimple
    {
        public override int PragmaToVersion => 20140507;

        protected override string SQL => @"
CREATE TABLE [databaseid] (
    [id] INTEGER PRIMARY KEY,
    [data] GUID
);
";
    }
}
