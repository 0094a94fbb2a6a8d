/*
 * Provides path-based access to collision journal databases: merging journal files into one
 * destination, reading results, ids, single collisions and the journal revision, and writing
 * collision deltas. Each call opens its own merger, reader or writer for the given path and
 * disposes of it before returning, so no connection is held between calls.
 */
using Welletec.Pilot.Common.Utils;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public class CollisionsJournalDatabaseProvider : ICollisionsDatabaseProvider
    {
        /// <summary>
        /// Each source file is deleted after its merge attempt, even when the merge throws. An
        /// exception then stops the remaining files, which stay on disk, and the merger is still
        /// disposed.
        /// </summary>
        public void MergeJournalFile(string journalDestination, IEnumerable<string> filesToMerge)
        {
            using (var merger = new BimCollisionsDatabaseMerger(journalDestination))
            {
                foreach (var fileToMrge in filesToMerge)
                {
                    try
                    {
                        merger.Merge(fileToMrge);
                    }
                    finally
                    {
                        FileHelper.DeleteFile(fileToMrge);
                    }
                }
            }
        }

        public ICollisionResults GetCollisionResults(string journalDestination, JournalRequest request)
        {
            using (var reader = new CollisionDetectorReader(journalDestination))
            {
                return reader.GetResults(request);
            }
        }

        public IEnumerable<CollisionId> GetCollisionsIds(string journalDestination)
        {
            using (var reader = new CollisionDetectorReader(journalDestination))
            {
                return reader.GetCollisionsIds();
            }
        }

        public IEnumerable<Collision> GetCollisions(string journalDestination, CollisionId collisionId)
        {
            using (var reader = new CollisionDetectorReader(journalDestination))
            {
                return reader.GetCollision(collisionId);
            }
        }

        public DateTime GetCollisionJournalCacheRevision(string journalFilename)
        {
            using (var reader = new CollisionDetectorReader(journalFilename))
            {
                return reader.GetCollisionJournalActualRevision();
            }
        }

        /// <summary>
        /// All collisions are written and relations rebuilt inside one transaction, so a failure
        /// part-way leaves none of this delta committed.
        /// </summary>
        public void WriteCollisionsDelta(string destination, IEnumerable<Collision> collisions)
        {
            using (var writer = new CollisionDetectorWriter(destination))
            {
                using (var transaction = writer.BeginTransaction())
                {
                    foreach (var collision in collisions)
                    {
                        writer.InsertOrUpdate(collision);
                    }

                    writer.BuildRelations();
                    transaction.Commit();
                }
            }
        }
    }
}
