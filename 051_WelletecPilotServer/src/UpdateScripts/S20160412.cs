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

        public override void UpdateMain(System.Data.SQLite.SQLiteConnection connection)
        {
            PreUpdate(connection, 10000);
        }

        public static void PreUpdate(System.Data.SQLite.SQLiteConnection connection, int limit)
        {
            var pool = connection.AsConnectionPool();
            using (var selector = new ObjectsAllSelectorLimit(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (var dObject in selector.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    // Only objects that have files are converted, but every object is saved.
                    if (dObject.Files.Any(x => true))
                        Welletec.Pilot.Core.UpdateScripts.S20160310.UpdateObject(dObject);
                    updater.Update(dObject);
                }
            }
        }
    }
}
