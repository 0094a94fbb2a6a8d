/*
 * Starts collision detection for an object between two lists of search-set ids and returns a Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public interface ICollisionDetectorService
    {
        Task<Guid> DetectCollisionsAsync(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet);
    }
}
