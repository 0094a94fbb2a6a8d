/*
 * Declares two public integer constants, 3 and 1, that name collision result format versions.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class CollisionsDetectorConstants
    {
        public const Int32 ACTUAL_COLLISION_RESULT_VERSION = 3;
        public const Int32 COLLISION_VERSION_WITHOUT_PART_CONNECTION = 1;
    }
}
