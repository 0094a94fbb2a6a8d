/*
 * Handles a coordination-model creation task by asking ICoordinationModelService to create the
 * model for the task's project if it does not exist yet. Cancellation is accepted and has no
 * effect.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ExternalTask.Listeners
{
    internal class CoordinationModelCreateListener : IExternalTasksListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CoordinationModelCreateListener));

        private readonly ICoordinationModelService _coordinationModelService;

        public CoordinationModelCreateListener(ICoordinationModelService coordinationModelService)
        {
            _coordinationModelService = coordinationModelService;
        }

        public Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask)
        {
            Logger.Debug($"Received create coordination model task");
            // The method is not async, so this exception is thrown directly to the caller instead
            // of being returned as a faulted task.
            if (!externalTask.ProjectId.HasValue)
                throw new ArgumentNullException(nameof(externalTask.ProjectId));
            // Completion is reported as soon as this call returns.
            _coordinationModelService.CreateCoordinationModelIfNotExists(externalTask.ProjectId.Value);
            return Task.FromResult(true);
        }

        public Task CancelReceivedAsync(Guid taskId)
        {
            return Task.CompletedTask;
        }
    }
}
