/*
 * Overrides only Version, leaving Script and PreUpdate to the base.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    public class S20170323 : UpdateDatabaseScript
    {
        public override long Version => 20170323;
    }
}
