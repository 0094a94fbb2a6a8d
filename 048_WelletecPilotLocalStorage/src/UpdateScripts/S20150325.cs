/*
 * Supplies a script that creates the notifications table, keyed by a GUID id with a BLOB payload.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150325 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20150325; }
        }

        protected override string Script { get; } = @"
CREATE TABLE [notifications] (
    [id] GUID PRIMARY KEY,
    [data] BLOB
);
";
    }
}
