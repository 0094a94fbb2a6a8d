using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    /// <summary>
    /// Enumerate the returned sequences before disposing the reader, since IEnumerable results may
    /// be read lazily from the store.
    /// </summary>
    public interface ICollisionDetectorResultReader : IDisposable
    {
        ICollisionResults GetResults();
        ICollisionResults GetResults(JournalRequest request);
        IEnumerable<Collision> GetCollision(CollisionId id);
        IEnumerable<CollisionId> GetCollisionsIds();
        DateTime GetCollisionJournalActualRevision();
        bool IsActualDBVersion();
        /// <summary>
        /// Возвращает список всех моделей модели объекта, по которым фиксировались пересечения
        /// </summary>
        /// <returns></returns>
        List<Guid> GetAffectedModelParts();
    }
}
