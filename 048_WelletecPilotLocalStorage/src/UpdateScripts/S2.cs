/*
 * Schema version 2 creates the current table, which holds a single data blob column and no key.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S2 : UpdateDatabaseScript
    {
        public override long Version { get { return 2; } }


        protected override string Script { get; } = @"
CREATE TABLE [current] (
    [data] BLOB
);
";
    }
}
