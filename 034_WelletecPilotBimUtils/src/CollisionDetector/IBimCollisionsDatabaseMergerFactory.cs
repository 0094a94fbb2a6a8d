using System;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public interface IBimCollisionsDatabaseMergerFactory
    {
        /// <summary>
        /// A merger is bound to one cache path at creation; merge each source into it, then dispose
        /// it.
        /// </summary>
        IBimCollisionsDatabaseMerger Create(string cache);
    }

    public interface IBimCollisionsDatabaseMerger : IDisposable
    {
        long Merge(string source);

        /// <summary>
        /// Get database version by create file.
        /// </summary>
        /// <param name="databaseFilename">Filename of source and destination database file.</param>
        /// <returns></returns>
        long GetVersion(string databaseFilename);
    }
}
