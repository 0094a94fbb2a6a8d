/*
 * Collects the ids of every file body an object references, across all previous snapshots and the
 * actual snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal static class NObjectExtensions
    {
        public static IEnumerable<Guid> GetObjectFileBodies(this INObject obj)
        {
            // The set drops duplicates when a file body appears in several snapshots; the order of
            // the returned ids is not defined.
            var fileBodyIds = new HashSet<Guid>();
            foreach (var id in obj.PreviousFileSnapshots.SelectMany(snapshot => snapshot.Files).Select(file => file.Id))
                fileBodyIds.Add(id);

            foreach (var id in obj.ActualFileSnapshot.Files.Select(file => file.Id))
                fileBodyIds.Add(id);

            return fileBodyIds;
        }
    }
}
