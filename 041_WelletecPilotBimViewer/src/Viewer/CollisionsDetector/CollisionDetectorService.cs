/*
 * Runs collision detection by passing an object id and two lists of object ids, with the injected
 * repository, to a processing-server command and returning the single Guid it yields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.SDK;
namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    internal class CollisionDetectorService : ICollisionDetectorService
    {
        private readonly IObjectsRepository _repository;
        public CollisionDetectorService(IObjectsRepository repository)
        {
            _repository = repository;
        }
        public async Task<Guid> DetectCollisionsAsync(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet)
        {
            // The inputs are not checked here, so null or empty lists reach the server call as
            // given, and its result is returned unchanged.
            var oids = await ProcessingServerCommands.DetectCollisionsAsync(_repository, objectId, leftSearchSet, rightSearchSet);

            return oids;          
        }           
    }
}
