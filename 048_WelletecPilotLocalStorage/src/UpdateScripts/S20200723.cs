/*
 * Rewrites every object that has at least one TaskReportTo relation, setting LastChange to -1.
 * Objects without such a relation are never written.
 */
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20200723 : UpdateDatabaseScript
    {
        public override long Version { get { return 20200723; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            using (var updater = new ObjectUpdater(connection))
            {
                foreach (var obj in objectsAllSelector.Enumerate(CancellationToken.None))
                {
                    // Only the presence of a matching relation matters. The list is checked with
                    // Any, and its contents are not used otherwise.
                    var links = obj.Relations
                                   .Where(r => r.Type == RelationType.TaskReportTo)
                                   .ToList();
                    if (!links.Any())
                        continue;
                    obj.LastChange = -1;
                    updater.Update(obj);
                }
            }
        }
    }
}
