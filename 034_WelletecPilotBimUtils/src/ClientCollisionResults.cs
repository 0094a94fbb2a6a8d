/*
 * Holds a list of collisions: either a new empty list, or the caller's list kept as given rather
 * than copied.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public class ClientCollisionResults
    {
        public ClientCollisionResults()
        {
            Collisions = new List<Collision>();
        }

        public ClientCollisionResults(List<Collision> collisions)
        {
            Collisions = collisions;
        }

        public IList<Collision> Collisions { get; }
    }
}
