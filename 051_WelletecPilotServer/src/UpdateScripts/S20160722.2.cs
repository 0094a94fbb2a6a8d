/*
 * Repairs access rights across all stored objects. It reads every object page by page and keeps
 * those holding an access record whose ValidThrough equals BadDate. Each such record is then
 * swapped for one that never expires, and the object is saved. All pages are collected before the
 * first update is written.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20160722 : DatabaseUpdateScript
    {
        /// <summary>
        /// Page size for the scan; the offset grows by this amount until a page comes back empty.
        /// </summary>
        private const int LIMIT = 10000;
        private static readonly DateTime BadDate = new DateTime(1899, 12, 30);

        public override int PragmaToVersion => 20160722;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var storage = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var updater = new ObjectUpdaterOld(connection))
            {
                var badObjects = new List<DObject>();
                var offset = 0;
                var objects = await storage.SelectAsync(LIMIT, offset, CancellationToken.None);
                while (objects.Any())
                {
                    // An object is kept if any one of its access records carries BadDate; the
                    // other records stay as they are.
                    badObjects.AddRange(objects.Where(o => o.Access.Any(a => a.Access.ValidThrough == BadDate)));
                    offset += LIMIT;
                    objects = await storage.SelectAsync(LIMIT, offset, CancellationToken.None);
                }
                foreach (var badObject in badObjects)
                {
                    // Iterates over a copy because the loop body removes and adds records on
                    // badObject.Access.
                    var accessRecords = badObject.Access.ToList();
                    foreach (var accessRecord in accessRecords)
                    {
                        if (accessRecord.Access.ValidThrough != BadDate)
                            continue;
                        badObject.Access.Remove(accessRecord);
                        // The replacement keeps OrgUnitId, AccessLevel and Inheritance and sets
                        // ValidThrough to DateTime.MaxValue. Its other arguments are 0,
                        // Guid.Empty, the default AccessType and null.
                        badObject.Access.AddDistinct(new AccessRecord(accessRecord.OrgUnitId, 0, Guid.Empty,
                            new Access(accessRecord.Access.AccessLevel, DateTime.MaxValue, accessRecord.Access.Inheritance, default(AccessType), null)));
                    }
                    await updater.UpdateAsync(badObject);
                }
            }
        }
    }
}
