/*
 * Rewrites the access lists of stored objects that have a stored parent. An inheritable record is
 * replaced when the parent holds any record for the same org unit and both objects share the same
 * secrecy flag. The replacement is a single non-inheritable Allow record with the old level and
 * expiry. All ids are read first; ObjectSelector then loads each object and its parent, and
 * ObjectUpdater saves changes.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20140801 : UpdateDatabaseScript
    {
        public override long Version
        {
            get { return 20140801; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var objectAllGuidSelector = new ObjectsAllGuidsSelector(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectUpdater = new ObjectUpdater(connection))
            {
                // The id list is fully read into memory before the loop, so objects saved inside
                // it cannot change which ids are visited.
                foreach (var guid in objectAllGuidSelector.SelectAsync().GetAwaiter().GetResult().ToList())
                {
                    DObject obj = objectSelector.Select(guid);

                    if (obj == null)
                        continue;

                    var parent = objectSelector.Select(obj.ParentId);
                    if (parent == null)
                        continue;

                    // Iterates a copy, so RemoveAll and AddDistinct below do not disturb the loop;
                    // with two inheritable records for one org unit, the second pass removes the
                    // record the first pass added, so the last such record decides the kept level.
                    foreach (var record in obj.Access.ToList())
                    {
                        if (!record.Access.IsInheritable)
                            continue;
                        // если есть запись с такой же группой доступа в наследуемых объектах 
                        // и родительский элемент имеет какую-либо информацию по безопасности
                        // но этот объект является секретным
                        // то удаляем правила наследования, тк - в этом случае они не будут работать
                        if (parent.Access.Any(x => x.OrgUnitId == record.OrgUnitId)
                            && obj.SecretInfo.IsSecret == parent.SecretInfo.IsSecret
                            )
                        {
                            obj.Access.RemoveAll(x => x.OrgUnitId == record.OrgUnitId);
                            // добавляем запись для переопределения наследуемых прав
                            obj.Access.AddDistinct(new AccessRecord(record.OrgUnitId, 0, Guid.Empty,  new Access(record.Access.AccessLevel, record.Access.ValidThrough, AccessInheritance.None, AccessType.Allow)));

                            // Saved once per matching record, so one object can be written several
                            // times.
                            objectUpdater.Update(obj);
                        }
                    }
                    
                }
            }
        }
    }
}
