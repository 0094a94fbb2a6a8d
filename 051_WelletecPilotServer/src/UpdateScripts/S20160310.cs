/*
 * Applies the shared core S20160310 object update to every object and writes each one back.
 */
using System.Threading;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20160310 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20160310; }
        }

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            await PreUpdate(connection, 10000);
        }

        public static async System.Threading.Tasks.Task PreUpdate(System.Data.SQLite.SQLiteConnection connection, int limit)
        {
            using (var selector = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdaterOld(connection))
            foreach (var dObject in selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
            {
                Welletec.Pilot.Core.UpdateScripts.S20160310.UpdateObject(dObject);
                await updater.UpdateAsync(dObject);
            }
        }
    }
}
