/*
 * Runs the shared core S20170615 update synchronously, handing it this connection's object
 * selector and updater as delegates.
 */
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20170615 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20170615; }
        }

        public override void UpdateMain(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var selector = new ObjectsAllSelectorLimit(pool))
            using (var updater = new ObjectUpdater(connection))
            using (var objectSelector = new ObjectSelector(pool))
            {
                // Update and Select are passed as method groups, so the core routine reads and
                // writes objects through these instances, which stay open until it returns.
                Welletec.Pilot.Core.UpdateScripts.S20170615.Update(updater.Update, selector, objectSelector.Select);
            }
        }
    }
}
