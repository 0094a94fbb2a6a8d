/*
 * Returns the first change whose new object, or whose old object when there is one, has the given
 * id, or null if no change matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    static class FindByIdChangesetHelper
    {
        public static DChange FindChangeById(this IEnumerable<DChange> allChanges, Guid id)
        {
            return allChanges.FirstOrDefault(x => x.New.Id == id || x.Old != null && x.Old.Id == id);
        }
    }
}
