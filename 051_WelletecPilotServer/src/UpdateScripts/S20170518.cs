/*
 * Schema step 20170518 delegates all its work to the core S20170518.UpdateAsync, passing it this
 * connection's object loader and saver as method groups together with the batch selector.
 */
using Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    internal class S20170518 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170518; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new ObjectSelectorOld(connection.AsConnectionPool()))
            using (var selectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                // The selectors and the updater are disposed only after the awaited call
                // completes.
                await Welletec.Pilot.Core.UpdateScripts.S20170518.UpdateAsync(selector.SelectAsync, updater.UpdateAsync, selectorLimit);
            }
        }
    }
}
