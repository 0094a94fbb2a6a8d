/*
 * Gathers ids of every file in an object's previous and actual file snapshots into one set, so
 * shared ids appear once.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server
{
    static class Extensions
    {
        public static IEnumerable<Guid> GetObjectFileBodies(this INObject obj)
        {
            var uniqueBodies = new HashSet<Guid>();
            var previousFiles = obj.PreviousFileSnapshots.SelectMany(snapshot => snapshot.Files);
            foreach (var file in previousFiles)
            {
                uniqueBodies.Add(file.Id);
            }

            foreach (var file in obj.ActualFileSnapshot.Files)
            {
                uniqueBodies.Add(file.Id);
            }

            // The hash set gives no defined order to the returned ids.
            return uniqueBodies;
        }
    }
}
