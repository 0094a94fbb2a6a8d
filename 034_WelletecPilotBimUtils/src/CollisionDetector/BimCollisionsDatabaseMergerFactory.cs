/*
 * Lazily created single factory that returns a new BimCollisionsDatabaseMerger on each call. Each
 * merger holds its own database connection, so the caller should dispose it.
 */
using System;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class BimCollisionsDatabaseMergerFactory : IBimCollisionsDatabaseMergerFactory
    {
        private static readonly Lazy<BimCollisionsDatabaseMergerFactory> Instance =
            new Lazy<BimCollisionsDatabaseMergerFactory>(() =>
                    new BimCollisionsDatabaseMergerFactory());

        public static BimCollisionsDatabaseMergerFactory GetInstance()
        {
            return Instance.Value;
        }

        private BimCollisionsDatabaseMergerFactory()
        {
            
        }

        public IBimCollisionsDatabaseMerger Create(string cache)
        {
            return new BimCollisionsDatabaseMerger(cache);
        }
    }
}
