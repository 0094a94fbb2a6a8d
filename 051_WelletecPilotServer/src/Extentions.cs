/*
 * Gathers the distinct file ids referenced by an object's previous file snapshots and its actual
 * snapshot into one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    static class Extentions
    {
        public static IEnumerable<Guid> GetObjectFileBodies(this INObject obj)
        {
            // The HashSet keeps an id that appears in several snapshots only once, and its
            // enumeration order is unspecified.
            var list = new HashSet<Guid>();
            foreach (var file in obj.PreviousFileSnapshots.SelectMany(snapshot => snapshot.Files))
            {
                list.Add(file.Id);
            }
            foreach (var file in obj.ActualFileSnapshot.Files)
            {
                list.Add(file.Id);
            }
            return list;
        }

    }
}
