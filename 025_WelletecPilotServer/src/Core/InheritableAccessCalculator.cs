using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    /// <summary>
    /// Works out which of an object's access records are passed down to its children, the set the
    /// storage keeps per object as its inheritable access.
    /// </summary>
    public static class InheritableAccessCalculator
    {
        /// <summary>
        /// Returns true when the inheritable records of the new access differ from those of the old
        /// one (a null old access, as for a new object, has none), so the stored set must be
        /// written. newRecords is the set to store; an empty set means the stored one is removed.
        /// The comparison keeps the records' order.
        /// </summary>
        public static bool TryCalcUpdate(IEnumerable<AccessRecord> oldAccess, IEnumerable<AccessRecord> newAccess,
            out List<AccessRecord> newRecords, out List<AccessRecord> oldRecords)
        {
            oldRecords = GetInheritable(oldAccess);
            newRecords = GetInheritable(newAccess);
            return !newRecords.SequenceEqual(oldRecords);
        }

        private static List<AccessRecord> GetInheritable(IEnumerable<AccessRecord> access)
        {
            return access == null
                ? new List<AccessRecord>()
                : access.Where(x => x.Access.IsInheritable).ToList();
        }
    }
}
