/*
 * Exposes the external task service to MEF composition by wrapping the instance given to its
 * constructor and forwarding the three task operations to it. Each method awaits the wrapped call,
 * so any exception from it surfaces through the returned task.
 */
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.DataClasses;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Extensions.Export
{
    [Export(typeof(IExternalTaskServiceAsync))]
    class ExternalTasksServiceExport : IExternalTaskServiceAsync
    {
        /// <summary>
        /// Receives every create, update and cancel call unchanged.
        /// </summary>
        private readonly IExternalTaskServiceAsync _externalTaskService;

        public ExternalTasksServiceExport(IExternalTaskServiceAsync externalTaskService)
        {
            _externalTaskService = externalTaskService;
        }

        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            await _externalTaskService.CreateExternalTaskAsync(task);
        }

        public async Task UpdateExternalTaskAsync(DExternalTask task)
        {
            await _externalTaskService.UpdateExternalTaskAsync(task);
        }

        public async Task CancelTaskAsync(Guid taskId)
        {
            await _externalTaskService.CancelTaskAsync(taskId);
        }
    }
}
