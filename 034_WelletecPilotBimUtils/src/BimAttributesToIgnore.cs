/*
 * Lists the BIM attribute group names to skip; currently only the geometry information property
 * set.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public class BimAttributesToIgnore
    {
        public const string BIM_GEOMETRY_GROUP = "Pset_GeometryInformation";

        public static IEnumerable<string> AllGroups()
        {
            yield return BIM_GEOMETRY_GROUP;
        }
    }
}
