/*
 * Looks up all collisions for one pair of ids; the caller must dispose it.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public interface ICollisionSelector :IDisposable
    {
        IList<Collision> Select(CollisionId id);
    }
}
