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

        public override void UpdateMain(System.Data.SQLite.SQLiteConnection connection)
        {
            PreUpdate(connection, 10000);
        }

        /// <summary>
        /// limit is not used; the batch size is fixed at 10000.
        /// </summary>
        public static void PreUpdate(System.Data.SQLite.SQLiteConnection connection, int limit)
        {
            using (var selector = new ObjectsAllSelectorLimit(connection.AsConnectionPool()))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdater(connection))
            foreach (var dObject in selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
            {
                // All objects are run through the core S20160310 conversion and then saved.
                Welletec.Pilot.Core.UpdateScripts.S20160310.UpdateObject(dObject);
                updater.Update(dObject);
            }
        }
    }
}
