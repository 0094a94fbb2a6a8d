/*
 * Holds a list of collision references, created empty on construction.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.SettingsData;
using System.Collections.Generic;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    internal class CollisionResultRef
    {
        public List<CollisionRef> Collisions;

        public CollisionResultRef()
        {
            Collisions = new List<CollisionRef>();
        }
    }
    
}
