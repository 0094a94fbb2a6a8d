using System.Data.SQLite;
using System.Threading.Tasks;
using log4net;
using log4net.Config;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version-only step: it does no work and only raises the schema version.
    /// </summary>
    class S20140620 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20140620; }
        }

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

    }
}
