/*
 * Passes the object selector's and updater's methods over the main SQLite database, together with
 * the global root object id, to a shared core update routine. All the update logic lives in that
 * routine.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.UpdateScripts;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20230317_TestPg_Update : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230317;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                // Both delegates stay valid only inside the using block, so the call is awaited
                // before they are disposed.
                await Server.Core.UpdateScripts
                    .S20230317_TestPg_Update
                    .UpdateAsync(selector.SelectAsync, updater.UpdateAsync, DObject.GlobalRootId);
            }
        }
    }
}
