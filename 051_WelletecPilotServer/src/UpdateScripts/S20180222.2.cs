using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20180222 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20180222;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
