/*
 * Disposable service that returns an IfcNodeId set for a journal Guid.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService
{
    public interface ICollisionSearchService : IDisposable
    {
        HashSet<IfcNodeId> Search(Guid journalId);
    }
}
