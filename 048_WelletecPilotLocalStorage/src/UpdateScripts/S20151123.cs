/*
 * Supplies a script that creates two tables: settings, keyed by a TEXT key, and
 * localsettingschanges, keyed by a GUID identity, each holding a BLOB payload.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20151123 : UpdateDatabaseScript
    {
        protected override string Script
        {
            get
            {
                return @"
CREATE TABLE [settings] (
    [key] TEXT PRIMARY KEY,
    [data] BLOB
);
CREATE TABLE [localsettingschanges] (
    [identity] GUID PRIMARY KEY,
    [data] BLOB
);
";
            }
        }

        public override long Version
        {
            get { return 20151123; }
        }
    }
}
