/*
 * Pre-update that hands the connection to UpdateDatabaseScriptExtensions.PreUpdateStatic with
 * S20150610 as the type argument.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150731 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20150731; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            UpdateDatabaseScriptExtensions.PreUpdateStatic<S20150610>(connection);
        }
    }
}
