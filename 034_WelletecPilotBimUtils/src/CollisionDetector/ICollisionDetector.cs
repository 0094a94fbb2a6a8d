/*
 * Starts collision detection for an object between two lists of search set Guids and returns a
 * Guid; the second overload also takes an operation id, the same key that cancellation requests
 * use.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    /// <summary>
    /// Интерфейс для запуска операции обнаружения пересечений
    /// </summary>
    public interface ICollisionDetector
    {
        Guid DetectCollisions(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet, int startedByUserId);
        Guid DetectCollisions(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet, int startedByUserId, Guid operationId);
        void RequestCancelProcessing(Guid operationId);
    }
}
