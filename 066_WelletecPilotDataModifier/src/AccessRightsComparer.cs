/*
 * Compares access records by org unit id and by equal Access values, so hash sets and Distinct
 * treat two identical grants to one unit as a single record.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class AccessRightsComparer : IEqualityComparer<AccessRecord>
    {
        public bool Equals(AccessRecord x, AccessRecord y)
        {
            return x.OrgUnitId == y.OrgUnitId && x.Access.Equals(y.Access);
        }

        public int GetHashCode(AccessRecord obj)
        {
            unchecked
            {
                var hashCode = obj.OrgUnitId;
                hashCode = (hashCode * 397) ^ obj.Access.GetHashCode();
                return hashCode;
            }
        }
    }
}
