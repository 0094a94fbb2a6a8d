/*
 * Exposes create, update and cancel of external tasks for one database. It builds its own
 * observable, database manager and task logic through ExternalTaskLogicFactory. Each call forwards
 * to the task logic and turns every failure into an ExternalTaskException. When no queue manager
 * was supplied, the factory yields BimCommandServicePretender. A null reference error raised in
 * that mode is reported as the server not being connected to the message queue.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.BimPretender;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using Welletec.Pilot.Server.ServerCommandApi;

namespace Welletec.Pilot.Server.ExternalTasks.Service
{
    class ExternalTaskServiceAsync : IExternalTaskServiceAsync
    {
        /// <summary>
        /// Kept only so the exception filters can tell whether the service runs without a queue
        /// manager.
        /// </summary>
        private readonly IExternalTasksQueueManager _queueManager;
        private readonly IExternalTaskLogic _externalTaskLogic;

        public ExternalTaskServiceAsync(IExternalTasksQueueManager queueManager, IServerStoragePool storagePool, IServerCommandService serverCommandService, string databaseName)
        {
            _queueManager = queueManager;
            var externalTaskUpdaterObservable = new ExternalTaskUpdaterObservable();
            var externalTasksDbManager = new ExternalTasksDbManager(storagePool, externalTaskUpdaterObservable);
            _externalTaskLogic = new ExternalTaskLogicFactory(queueManager, serverCommandService, externalTaskUpdaterObservable, externalTasksDbManager, databaseName).CreateExternalTaskLogic();
        }

        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            try
            {
                await _externalTaskLogic.CreateExternalTaskAsync(task);
            }
            catch (NullReferenceException) when (_queueManager == null)
            {
                // Only a NullReferenceException raised while the queue manager is null gets this
                // message; with a queue manager present the filter is false and the same exception
                // falls to the general clause below.
                throw new ExternalTaskException("Server not connected to RabbitMQ");
            }
            catch (Exception ex)
            {
                // The replacement keeps just the message, so the original exception type and stack
                // are not passed on.
                throw new ExternalTaskException(ex.Message);
            }
        }

        public async Task UpdateExternalTaskAsync(DExternalTask task)
        {
            try
            {
                await _externalTaskLogic.UpdateExternalTaskAsync(task);
            }
            catch (NullReferenceException) when (_queueManager == null)
            {
                throw new ExternalTaskException("Server not connected to RabbitMQ");
            }
            catch (Exception ex)
            {
                throw new ExternalTaskException(ex.Message);
            }
        }

        public async Task CancelTaskAsync(Guid taskId)
        {
            try
            {
                await _externalTaskLogic.CancelTaskAsync(taskId);
            }
            catch (NullReferenceException) when (_queueManager == null)
            {
                throw new ExternalTaskException("Server not connected to RabbitMQ");
            }
            catch (Exception ex)
            {
                throw new ExternalTaskException(ex.Message);
            }
        }
    }
}
