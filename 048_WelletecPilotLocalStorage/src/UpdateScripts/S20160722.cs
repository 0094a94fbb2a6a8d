/*
 * Rewrites access records whose ValidThrough equals BadDate. It pages through all objects 10000 at
 * a time, keeps those with at least one such record, and then replaces each matching record. The
 * new record carries DateTime.MaxValue as its expiry, the same org unit, level and inheritance,
 * and 0 and Guid.Empty as the second and third arguments. Each kept object is saved once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    //[247764] Прав доступа lifetime = "Бессрочно" на объекты = datetime.MaxValue
    class S20160722 : UpdateDatabaseScript
    {
        private const int LIMIT = 10000;

        public override long Version
        {
            get { return 20160722; }
        }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (ObjectsAllSelectorLimit objectsAllSelectorLimit = new ObjectsAllSelectorLimit(connection))
            using (ObjectUpdater objectUpdater = new ObjectUpdater(connection))
            {
                var objectsToUpdate = new List<DObject>();
                var offset = 0;
                var objects = objectsAllSelectorLimit.SelectAsync(LIMIT, offset, CancellationToken.None).GetAwaiter().GetResult().ToArray();
                while (objects.Any())
                {
                    // Objects are held in memory until paging ends, and no update happens while
                    // paging runs.
                    objectsToUpdate.AddRange(objects.Where(o => o.Access.Any(a => a.Access.ValidThrough == BadDate)));
                    offset += LIMIT;
                    objects = objectsAllSelectorLimit.SelectAsync(LIMIT, offset, CancellationToken.None).GetAwaiter().GetResult().ToArray();
                }

                foreach (var obj in objectsToUpdate)
                {
                    foreach (var record in obj.Access.ToList())
                    {
                        if (record.Access.ValidThrough != BadDate)
                            continue;
                        obj.Access.Remove(record);
                        // The new record is always Allow, whatever type the replaced record had.
                        obj.Access.AddDistinct(new AccessRecord(record.OrgUnitId, 0, Guid.Empty, new Access(record.Access.AccessLevel, DateTime.MaxValue, record.Access.Inheritance, AccessType.Allow)));
                    }
                    objectUpdater.Update(obj);
                }
            }
        }

        /// <summary>
        /// Compared by exact equality, so an expiry that differs by even one tick is left
        /// unchanged.
        /// </summary>
        private static readonly DateTime BadDate = new DateTime(1899, 12, 30);
    }
}
