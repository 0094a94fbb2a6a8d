/*
 * Schema version 1 creates the people table, in which each row is an integer key plus an opaque
 * data blob.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S1 : UpdateDatabaseScript
    {
        public override long Version { get { return 1; } }


        protected override string Script { get; } = @"
CREATE TABLE [people] (
    [id] INTEGER PRIMARY KEY,
    [data] BLOB
);
";
    }
}
