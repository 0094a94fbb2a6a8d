/*
 * Supplies its SQL through the Script override rather than PreUpdate; the SQL creates the
 * not_applied_changesets table, with a single BLOB column, when it is absent.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal sealed class S20200910 : UpdateDatabaseScript
    {
        public override long Version { get; } = 20200910;

        protected override string Script { get; } = @"
CREATE TABLE IF NOT EXISTS [not_applied_changesets] (
    [data] BLOB
);
";
    }
}
