/*
 * Compares MPosition values by their Order and Position, for collections that accept a custom
 * equality comparer.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class MPositionEqualityComparer : IEqualityComparer<MPosition>
    {
        public bool Equals(MPosition x, MPosition y)
        {
            // Any fields besides Order and Position play no part in this comparison.
            return x.Order == y.Order && x.Position == y.Position;;
        }

        public int GetHashCode(MPosition obj)
        {
            return obj.GetHashCode(); 
        }
    }
}
