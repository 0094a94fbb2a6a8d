/*
 * Works on collision journal files by path: writes a delta of collisions to a destination, merges
 * several files into a journal, reads a journal's cache revision as a DateTime, and queries
 * results by JournalRequest, all collision ids, or the collisions for one id.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    /// <summary>
    /// Интерфейс провайдера базы данных пересечений
    /// </summary>
    public interface ICollisionsDatabaseProvider
    {
        void WriteCollisionsDelta(string destination, IEnumerable<Collision> collisions);
        void MergeJournalFile(string journalDestination, IEnumerable<string> filesToMerge);
        DateTime GetCollisionJournalCacheRevision(string journalFilename);
        ICollisionResults GetCollisionResults(string journalDestination, JournalRequest request);
        IEnumerable<CollisionId> GetCollisionsIds(string journalDestination);
        IEnumerable<Collision> GetCollisions(string journalDestination, CollisionId collisionId);
    }
}
