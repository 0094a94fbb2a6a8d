/*
 * Runs the shared S20200923 update from Welletec.Pilot.Core on the messages database only; the
 * main connection is accepted but not used.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200923 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200923;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            await Welletec.Pilot.Core.UpdateScripts.S20200923.UpdateAsync(messagesConnection);
        }
    }
}
