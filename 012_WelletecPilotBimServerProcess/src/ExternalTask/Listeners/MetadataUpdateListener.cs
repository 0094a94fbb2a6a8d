/*
 * Passes a metadata-update task's object id, task id and initiator to IModelMetadataUpdater.
 * Cancellation requests complete without doing anything.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ExternalTask.Listeners
{
    internal class MetadataUpdateListener : IExternalTasksListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MetadataUpdateListener));

        private readonly IModelMetadataUpdater _modelMetadataUpdater;

        public MetadataUpdateListener(IModelMetadataUpdater modelMetadataUpdater)
        {
            _modelMetadataUpdater = modelMetadataUpdater;
        }

        public Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask)
        {
            Logger.Debug($"Received metadata update task");
            // A missing ObjectId is thrown synchronously to the caller, because the method is not
            // async and nothing here catches it.
            if (!externalTask.ObjectId.HasValue)
                throw new ArgumentNullException(nameof(externalTask.ObjectId));
            _modelMetadataUpdater.UpdateModelMetadata(externalTask.ObjectId.Value, externalTask.Id, externalTask.InitiatorId);
            return Task.FromResult(true);
        }

        public Task CancelReceivedAsync(Guid taskId)
        {
            return Task.CompletedTask;
        }
    }
}
