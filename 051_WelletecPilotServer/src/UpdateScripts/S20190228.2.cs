/*
 * Advances the main database to version 20190228 without touching data; the update returns an
 * already completed task.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
	internal class S20190228 : DatabaseUpdateScript
	{
		public override int PragmaToVersion => 20190228;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }
	}
}
