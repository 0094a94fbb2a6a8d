/*
 * Replaces access records that expire on BadDate with records that never expire. All objects are
 * read in pages of LIMIT until an empty page comes back, and those with any such record are
 * collected. Each collected object then has its matching records swapped and is saved.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using DataClasses;
    using DataModifier;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    class S20160722 : DatabaseUpdateScript
    {
        private const int LIMIT = 10000;
        private static readonly DateTime BadDate = new DateTime(1899, 12, 30);

        public override int PragmaToVersion => 20160722;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var storage = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var badObjects = new List<DObject>();

                var offset = 0;
                var selectedObjects = await storage.SelectAsync(LIMIT, offset, CancellationToken.None);
                while (selectedObjects.Any())
                {
                    // Only ValidThrough is compared, so records with any other expiry date are
                    // untouched.
                    badObjects.AddRange(selectedObjects.Where(o => o.Access.Any(a => a.Access.ValidThrough == BadDate)));

                    offset += LIMIT;
                    selectedObjects = await storage.SelectAsync(LIMIT, offset, CancellationToken.None);
                }

                foreach (var obj in badObjects)
                {
                    // ToList takes a copy, so records can be removed from obj.Access while
                    // iterating.
                    foreach (var record in obj.Access.ToList())
                    {
                        if (record.Access.ValidThrough != BadDate)
                            continue;

                        obj.Access.Remove(record);
                        // The replacement keeps the org unit, access level and inheritance, sets
                        // ValidThrough to DateTime.MaxValue, and is added through AddDistinct.
                        obj.Access.AddDistinct(new AccessRecord(record.OrgUnitId, 0, Guid.Empty, new Access(record.Access.AccessLevel, DateTime.MaxValue, record.Access.Inheritance)));
                    }

                    await objectUpdater.UpdateAsync(obj);
                }
            }
        }
    }
}
