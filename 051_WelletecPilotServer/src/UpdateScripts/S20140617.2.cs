using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version-only step: it does no work and only raises the schema version.
    /// </summary>
    class S20140617 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20140617; }
        }

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
