/*
 * Runs a shared core update starting from the global root object. The old-style selector and
 * updater are passed as delegates, so the core routine reads and writes objects through this
 * SQLite connection.
 */
using System;
using Welletec.Pilot.Core.UpdateScripts;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.Extentions;
using Welletec.Pilot.Server.Core.Extentions;
using Welletec.Pilot.Server.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20230317_TestPg_Update : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230317;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new ObjectSelectorOld(connection.AsConnectionPool()))
            {
                using (var updater = new ObjectUpdaterOld(connection))
                {
                    // The full name is needed because this class has the same name as the core
                    // class.
                    await Server.Core.UpdateScripts.S20230317_TestPg_Update.UpdateAsync(selector.SelectAsync, updater.UpdateAsync, DObject.GlobalRootId);
                }
            }
        }
    }
}
