/*
 * Runs the core S20170518 update over this server's database, giving it a single-object reader and
 * writer plus a batched selector over all objects.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20170518 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20170518;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var selectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                // The method groups bind the old selector and updater directly as the core
                // routine's read and write callbacks.
                await Welletec.Pilot.Core.UpdateScripts.S20170518.UpdateAsync(selector.SelectAsync, updater.UpdateAsync, selectorLimit);
            }
        }
    }
}
