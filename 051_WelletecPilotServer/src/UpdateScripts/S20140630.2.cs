using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140630 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20140630; }
        }

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
    }
}
