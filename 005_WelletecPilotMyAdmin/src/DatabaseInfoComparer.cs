/*
 * Compares DatabaseInfo values by Id alone, so hash-based collections treat any two records
 * sharing an Id as duplicates.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.MyAdmin
{
    class DatabaseInfoComparer : IEqualityComparer<DatabaseInfo>
    {
        public bool Equals(DatabaseInfo x, DatabaseInfo y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(DatabaseInfo obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
