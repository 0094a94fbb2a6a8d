/*
 * Schema version 3 creates the organisationunits table, in which each row is an integer primary
 * key plus an opaque data blob.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S3 : UpdateDatabaseScript
    {
        public override long Version { get { return 3; } }

        protected override string Script { get; } = @"
CREATE TABLE [organisationunits] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);
";
    }
}
