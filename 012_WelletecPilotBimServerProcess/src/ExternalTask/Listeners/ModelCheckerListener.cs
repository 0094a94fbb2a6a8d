/*
 * Forwards model-check tasks and their cancellations to the shared BimModelCheckerQueue, which
 * carries out the checking and handles cancellation by task id.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.ExternalTasks.BimPretender;
using Welletec.Pilot.BimServer.Process.BimModelChecker;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ExternalTask.Listeners
{
    internal class ModelCheckerListener : IExternalTasksListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ModelCheckerListener));

        private readonly BimModelCheckerQueue _processingContextBimModelCheckerQueue;

        public ModelCheckerListener(BimModelCheckerQueue processingContextBimModelCheckerQueue)
        {
            _processingContextBimModelCheckerQueue = processingContextBimModelCheckerQueue;
        }

        public Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask)
        {
            Logger.Debug($"Received task {externalTask.Id}");
            // Only JournalId is taken from the protobuf payload. The initiator and the task id
            // come from the task envelope.
            var taskData = ProtoSerializer.Deserialize<BimModelCheckExternalTaskData>(externalTask.TaskData);
            // The check is queued and true is returned immediately, without waiting for the check
            // to run.
            _processingContextBimModelCheckerQueue.CheckModel(taskData.JournalId, externalTask.InitiatorId, externalTask.Id);
            return Task.FromResult(true);
        }

        public Task CancelReceivedAsync(Guid taskId)
        {
            Logger.Debug($"Cancel requested {taskId}");
            _processingContextBimModelCheckerQueue.RequestCancelProcessing(taskId);
            return Task.CompletedTask;
        }
    }
}
