/*
 * Creates the notifications table without a primary key, so id values may repeat, and adds a
 * non-unique index on id for lookups.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20150330 : DatabaseUpdateScriptSimple
    {
        protected override string SQL => @"
            CREATE TABLE [notifications] (
                [id] INTEGER,
                [data] BLOB
            );
            CREATE INDEX notifications_index ON [notifications] ( [id] );
";

        public override int PragmaToVersion => 20150330;
    }
}
