/*
 * Runs only against the messages database and hands messagesConnection to the core S20200923
 * routine; the main connection is not used.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200923 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200923;

        public override async Task UpdateMessagesAsync(SQLiteConnection connection, SQLiteConnection messagesConnection)
        {
            // The global:: prefix keeps the name from resolving to this class of the same name.
            await global::Welletec.Pilot.Core.UpdateScripts.S20200923.UpdateAsync(messagesConnection);
        }
    }
}
