/*
 * Treats two objects as equal when their Ids match. A null on either side is never equal, even to
 * another null.
 */
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    internal class ProjectionsIdComparer : IEqualityComparer<IObject>
    {
        public bool Equals(IObject x, IObject y)
        {
            if (x == null || y == null)
            {
                return false;
            }
            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(IObject obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
