/*
 * Builds the sequence of all RelationType enum values on first access and returns that same cached
 * object afterwards.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    public static class RelationTypes
    {
        private static IEnumerable<RelationType> AllCache;

        public static IEnumerable<RelationType> All => AllCache ?? (AllCache = System.Enum.GetValues(typeof(RelationType)).Cast<RelationType>());
    }
}
