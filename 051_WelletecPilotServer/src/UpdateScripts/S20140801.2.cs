/*
 * For every object id, loads the object and its parent. Inheritable access records that match a
 * parent entry for the same org unit are rewritten as explicit, non-inheritable Allow records.
 * Objects or parents that cannot be loaded are skipped.
 */
using System.Threading.Tasks;
using System.Data.SQLite;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140801 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20140801; }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();

            using (var allGuidsSelector = new ObjectsAllGuidsSelector(connection.AsConnectionPool()))
            using (var objectSelector = new ObjectSelectorOld(pool))
            using (var objectUpdater= new ObjectUpdaterOld(connection))
            {
                var guids = await allGuidsSelector.SelectAsync();
                foreach (var guid in guids)
                {
                    var obj = await objectSelector.SelectAsync(guid);
                    if (obj == null)
                    {
                        continue;
                    }
                    var parent = await objectSelector.SelectAsync(obj.ParentId);
                    if (parent == null)
                    {
                        continue;
                    }
                    // ToList takes a snapshot because the loop body removes and adds entries in
                    // obj.Access.
                    foreach (var record in obj.Access.ToList())
                    {
                        // The secrecy test compares the object with its parent, not the record, so
                        // when their IsSecret flags differ, every record of the object is skipped.
                        if (!record.Access.IsInheritable || !parent.Access.Any(x => x.OrgUnitId == record.OrgUnitId) || obj.SecretInfo.IsSecret != parent.SecretInfo.IsSecret)
                        {
                            continue;
                        }
                        // Every record for that org unit is removed, not just this one, and
                        // replaced by a single record that keeps the access level and
                        // ValidThrough.
                        obj.Access.RemoveAll(x => x.OrgUnitId == record.OrgUnitId);
                        obj.Access.AddDistinct(new AccessRecord(record.OrgUnitId, 0, System.Guid.Empty,
                           new Access(record.Access.AccessLevel, record.Access.ValidThrough, AccessInheritance.None, AccessType.Allow)));
                        // The object is saved once per changed record, so an object with three
                        // such records is written three times.
                        await objectUpdater.UpdateAsync(obj);
                    }
                }
            }
        }

    }
}
