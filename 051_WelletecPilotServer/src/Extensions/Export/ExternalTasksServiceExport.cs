/*
 * Exposes an IExternalTaskServiceAsync to MEF composition by wrapping another instance. Each of
 * the three operations awaits the matching call on the wrapped service, so create, update and
 * cancel behave exactly as the inner service does.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Extensions.Export
{
    [Export(typeof(IExternalTaskServiceAsync))]
    class ExternalTasksServiceExport : IExternalTaskServiceAsync
    {
        private readonly IExternalTaskServiceAsync _externalTaskService;

        public ExternalTasksServiceExport(IExternalTaskServiceAsync externalTaskService)
        {
            _externalTaskService = externalTaskService;
        }

        /// <summary>
        /// Awaiting here means an exception from the inner service surfaces through this method's
        /// returned task.
        /// </summary>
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
