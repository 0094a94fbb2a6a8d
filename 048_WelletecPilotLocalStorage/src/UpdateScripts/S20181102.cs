/*
 * Declares version 20181102 with no migration work of its own.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20181102 : UpdateDatabaseScript
    {
        public override long Version { get { return 20181102; } }
    }
}
