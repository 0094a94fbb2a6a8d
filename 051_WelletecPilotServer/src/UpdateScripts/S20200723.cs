/*
 * Resets the version of task attachment relations. For every object, each TaskAttachments relation
 * whose VersionId is not DateTime.MaxValue is replaced by a copy with VersionId set to
 * DateTime.MinValue, and the object is then saved through ObjectUpdaterOld. Objects without such
 * relations are skipped and not written.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.UpdateScripts.Utils;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20200723 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200723;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                foreach (var obj in objectAllSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None))
                {
                    // Materialized with ToList so that the loop below can remove and add entries
                    // in obj.Relations without enumerating the collection it is changing.
                    var attachmentsRelations = obj.Relations.Where(r => r.Type == RelationType.TaskAttachments).ToList();

                    if (!attachmentsRelations.Any())
                        continue;

                    foreach (var relation in attachmentsRelations)
                    {
                        // Relations already at DateTime.MaxValue keep their value.
                        if (relation.VersionId == DateTime.MaxValue)
                            continue;
                        var clone = relation; // DRelation is a struct: the copy is the clone
                        clone.VersionId = DateTime.MinValue;
                        // The old value is removed and the edited copy added, since changing the
                        // copy alone would leave the stored relation as it was.
                        obj.Relations.Remove(relation);
                        obj.Relations.Add(clone);
                    }

                    await objectUpdater.UpdateAsync(obj);
                }
            }
        }
    }
}
