/*
 * Finds the first change whose new object, or old object when present, has the given id, and
 * returns null when none matches.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server
{
    static class FindByIdChangesetHelper
    {
        public static DChange FindChangeById(this IEnumerable<DChange> allChanges, Guid id)
        {
            var suitableChange = allChanges.FirstOrDefault(x => x.New.Id == id || (x.Old != null && x.Old.Id == id));

            return suitableChange;
        }
    }
}
