using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Settings of one collision detection run: those read from the collisions journal's attributes
    /// (detectionWeakDistance, checkSpaces, checkVoids, includeDescendants) and the live search
    /// sets of both sides.
    /// </summary>
    public class CollisionDetectorParams
    {
        /// <summary>
        /// Elements closer than this distance count as a weak collision; zero when the journal does
        /// not set it.
        /// </summary>
        public double WeakDistance { get; set; }

        public bool CheckSpaces { get; set; }

        public bool CheckVoids { get; set; }

        /// <summary>
        /// Whether the elements found by a search set bring their descendants with them.
        /// </summary>
        public bool IncludeDescendants { get; set; }

        public List<INObject> LeftSearchSets { get; set; } = new List<INObject>();

        public List<INObject> RightSearchSets { get; set; } = new List<INObject>();
    }
}
