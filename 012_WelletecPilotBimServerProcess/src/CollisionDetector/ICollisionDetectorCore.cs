/*
 * Hooks for an operation's creation and queueing sit beside DetectCollisionsAsync. That method
 * receives a left and a right list of object ids to compare, plus the operation builder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    internal interface ICollisionDetectorCore
    {
        Task DetectCollisionsAsync(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet, IOperationBuilder operationBuilder);
        void OnDetectionOperationCreated(Guid objectId, IOperationBuilder operationBuilder);
        Task OnDetectionOperationQueuedAsync(Guid objectId, IOperationBuilder operationBuilder);
    }
}
