/*
 * Supplies a script that creates the tasks table, keyed by a GUID id with a BLOB payload.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20141112 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20141112; }
        }

        protected override string Script { get; } = @"
CREATE TABLE [tasks] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);
";
    }
}
