/*
 * For each object that has Destination relations, replaces every such relation whose VersionId is
 * not DateTime.MaxValue with a copy whose VersionId is DateTime.MinValue, and then saves the
 * object. The objects are read through ObjectsAllSelectorLimitOld together with the guid selector,
 * and they are written back one by one through ObjectUpdaterOld on the same connection.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20200723 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20200723;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var objectsEnumerable = objectAllSelectorLimit.EnumerateToUpdate(guidsSelector);
                foreach (var dObject in objectsEnumerable)
                {
                    // Copies the matches into a new list so that the loop below can remove from
                    // and add to dObject.Relations without enumerating that collection at the same
                    // time.
                    var destinations = dObject.Relations.Where(r => r.Type == RelationType.Destination).ToList();

                    if (destinations.Any())
                    {
                        foreach (var destination in destinations)
                        {
                            // Relations already stamped with DateTime.MaxValue are left unchanged.
                            if (destination.VersionId == DateTime.MaxValue)
                                continue;

                            // The change is made on a clone, which then replaces the original; the
                            // fixed relation therefore goes through Add rather than staying where
                            // the original was.
                            var fixedDestination = destination.Clone();
                            fixedDestination.VersionId = DateTime.MinValue;

                            dObject.Relations.Remove(destination);
                            dObject.Relations.Add(fixedDestination);
                        }

                        // The object is saved whenever it has any Destination relation, even if
                        // every one of them was skipped above.
                        await objectUpdater.UpdateAsync(dObject);
                    }
                }
            }
        }
    }
}
