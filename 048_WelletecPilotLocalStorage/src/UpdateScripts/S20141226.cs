/*
 * Drops the tasks table; plain DROP TABLE, unlike IF EXISTS, raises an error when the table is
 * absent.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20141226 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20141226; }
        }

        protected override string Script { get; } = @"
DROP TABLE [tasks];
";
    }
}
