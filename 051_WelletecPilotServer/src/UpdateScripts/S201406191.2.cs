using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    /// <summary>
    /// Version-only step: it does no work and only raises the schema version.
    /// </summary>
    class S201406191 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 201406191; }
        }

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
