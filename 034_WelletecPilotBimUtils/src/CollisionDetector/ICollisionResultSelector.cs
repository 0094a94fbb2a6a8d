/*
 * Disposable SQLite selector of collision results, either all or filtered by JournalRequest, per
 * CollisionId or as ids only, plus affected model parts and building a Collision from an
 * SQLiteDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public interface ICollisionResultSelector : IDisposable
    {
        ICollisionResults Select(JournalRequest request);
        ICollisionResults Select();
        IList<Collision> Select(CollisionId id);
        IList<CollisionId> SelectIds();
        Collision ReadCollision(SQLiteDataReader reader);
        List<Guid> GetAffectedModelParts();
    }
}
