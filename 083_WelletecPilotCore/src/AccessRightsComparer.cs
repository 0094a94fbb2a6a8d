/*
 * Compares access records by org unit id and access value, so hash sets or Distinct treat records
 * giving the same access to the same unit as duplicates.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class AccessRightsComparer : IEqualityComparer<AccessRecord>
    {
        public bool Equals(AccessRecord x, AccessRecord y)
        {
            return x.OrgUnitId == y.OrgUnitId && x.Access.Equals(y.Access);
        }

        public int GetHashCode(AccessRecord obj)
        {
            // Lets the multiply wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = obj.OrgUnitId;
                hashCode = (hashCode * 397) ^ obj.Access.GetHashCode();
                return hashCode;
            }
        }
    }
}
