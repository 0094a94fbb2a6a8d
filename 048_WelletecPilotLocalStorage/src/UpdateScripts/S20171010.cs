/*
 * Version 20171010 marker that overrides only Version and adds no behaviour of its own.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20171010 : UpdateDatabaseScript
    {
        public override long Version => 20171010;
    }
}
