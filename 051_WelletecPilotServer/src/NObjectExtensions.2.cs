/*
 * Collects the ids of every file body an object references, across all previous file snapshots and
 * the actual one.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server
{
    static class NObjectExtensions
    {
        public static IEnumerable<Guid> GetObjectFileBodies(this INObject obj)
        {
            // The HashSet drops ids shared by several snapshots, so each body id appears once.
            var result = new HashSet<Guid>();

            foreach (var file in obj.PreviousFileSnapshots.SelectMany(snapshot => snapshot.Files))
            {
                result.Add(file.Id);
            }

            foreach (var file in obj.ActualFileSnapshot.Files)
            {
                result.Add(file.Id);
            }

            return result;
        }
    }
}
