/*
 * Walks every object and runs the shared core S20160310 update only on objects that have at least
 * one file. Every enumerated object is written back.
 */
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20160412 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20160412; }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            await PreUpdate(connection, 10000);
        }

        public static async System.Threading.Tasks.Task PreUpdate(System.Data.SQLite.SQLiteConnection connection, int limit)
        {
            var pool = connection.AsConnectionPool();
            using (var selector = new ObjectsAllSelectorLimitOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                foreach (var dObject in selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    // Any(x => true) is true exactly when the file list is non-empty.
                    if (dObject.Files.Any(x => true))
                        Welletec.Pilot.Core.UpdateScripts.S20160310.UpdateObject(dObject);
                    await updater.UpdateAsync(dObject);
                }
            }
        }
    }
}
