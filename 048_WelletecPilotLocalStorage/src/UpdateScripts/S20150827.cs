/*
 * Pre-update that hands the connection to UpdateDatabaseScriptExtensions.PreUpdateStatic with
 * S20150610 as the type argument, the same call S20150731 makes.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20150827 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20150827; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            // не было корректного обновления при обновлении предыдущей версии
            UpdateDatabaseScriptExtensions.PreUpdateStatic<S20150610>(connection);
        }
    }
}
