/*
 * For every object GUID, loads the object and its parent, skipping the object when either is
 * missing. Qualifying access records are then rewritten as item-only records.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140801 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20140801;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();
            using (var objectAllGuidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectSelector = new ObjectSelectorOld(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                IReadOnlyList<Guid> ids = await objectAllGuidsSelector.SelectAsync();
                foreach (var objId in ids)
                {
                    var obj = await objectSelector.SelectAsync(objId);
                    if (obj == null)
                        continue;
                    var parent = await objectSelector.SelectAsync(obj.ParentId);
                    if (parent == null)
                        continue;

                    // ToList walks a copy, so removing and adding entries on obj.Access inside the
                    // loop does not change the sequence being walked.
                    foreach (var record in obj.Access.ToList())
                    {
                        // A record is rewritten only when all three hold: it is inheritable, the
                        // parent has a record for the same org unit, and both objects share
                        // IsSecret. Example: an inheritable record for unit 5, under a parent
                        // holding unit 5, with neither object secret.
                        if (!record.Access.IsInheritable || 
                            !parent.Access.Any(x => x.OrgUnitId == record.OrgUnitId) || 
                            obj.IsSecret != parent.IsSecret)
                            continue;
                        // Every record for that org unit is removed, leaving a single ItemOnly
                        // record with the same level and ValidThrough.
                        obj.Access.RemoveAll(x => x.OrgUnitId == record.OrgUnitId);
                        obj.Access.AddDistinct(new DataClasses.AccessRecord(record.OrgUnitId, 0, Guid.Empty,
                            new DataClasses.Access(record.Access.AccessLevel, record.Access.ValidThrough,
                                DataClasses.AccessInheritance.ItemOnly)));
                        // The object is saved after each rewritten record, so one object may be
                        // written several times.
                        await objectUpdater.UpdateAsync(obj);
                    }
                }
            }
        }
    }
}
