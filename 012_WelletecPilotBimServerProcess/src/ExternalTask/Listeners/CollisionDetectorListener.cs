/*
 * Turns a collision-detection task into a request on the shared CollisionDetectorQueue and passes
 * cancellation requests to that same queue by task id.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.ExternalTasks.BimPretender;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ExternalTask.Listeners
{
    internal class CollisionDetectorListener : IExternalTasksListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CollisionDetectorListener));

        private readonly CollisionDetectorQueue _processingContextCollisionDetectorQueue;

        public CollisionDetectorListener(CollisionDetectorQueue processingContextCollisionDetectorQueue)
        {
            _processingContextCollisionDetectorQueue = processingContextCollisionDetectorQueue;
        }

        /// <summary>
        /// TaskData is protobuf-deserialized into the object id and the left and right search sets.
        /// The work is handed to the queue together with the initiator and the task id, and true is
        /// returned at once, so the returned task does not wait for detection to finish. A null or
        /// malformed payload surfaces as an exception from this method.
        /// </summary>
        public Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask)
        {
            Logger.Debug($"Received task {externalTask.Id}");
            var taskData = ProtoSerializer.Deserialize<CollisionDetectorExternalTaskData>(externalTask.TaskData);
            _processingContextCollisionDetectorQueue.DetectCollisions(taskData.ObjectId, taskData.LeftSearchSet, taskData.RightSearchSet, externalTask.InitiatorId, externalTask.Id);
            return Task.FromResult(true);
        }

        public Task CancelReceivedAsync(Guid taskId)
        {
            Logger.Debug( $"Cancel requested {taskId}");
            _processingContextCollisionDetectorQueue.RequestCancelProcessing(taskId);
            return Task.CompletedTask;
        }
    }
}
