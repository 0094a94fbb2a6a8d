/*
 * Service-side entry for creating, updating and cancelling external tasks for one database. The
 * constructor wires a fresh observable, database manager and factory-chosen logic, the same way
 * the async API does. Each call forwards to that logic and turns failures into
 * ExternalTaskException. A NullReferenceException raised while no queue manager was supplied is
 * reported as a missing RabbitMQ connection instead of its raw message.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using Welletec.Pilot.Server.ServerCommandApi;

namespace Welletec.Pilot.Server.ExternalTasks.Service
{
    class ExternalTaskServiceAsync : IExternalTaskServiceAsync
    {
        /// <summary>
        /// Kept only so the exception filters can tell whether the service was built without a
        /// queue connection.
        /// </summary>
        private readonly IExternalTasksQueueManager _queueManager;
        private readonly IExternalTaskLogic _externalTaskLogic;

        public ExternalTaskServiceAsync(IExternalTasksQueueManager queueManager, IServerStoragePool storagePool, IServerCommandService serverCommandService ,
            string databaseName)
        {
            _queueManager = queueManager;
            var tasksObservable = new ExternalTaskUpdaterObservable();
            var externalTasksDbManager = new ExternalTasksDbManager(storagePool, tasksObservable);
            _externalTaskLogic = new ExternalTaskLogicFactory(queueManager, serverCommandService, tasksObservable, 
                externalTasksDbManager, databaseName).CreateExternalTaskLogic();

        }

        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            try
            {
                await _externalTaskLogic.CreateExternalTaskAsync(task);
            }
            catch(NullReferenceException) when (_queueManager == null)
            {
                // Reached only when the queue manager is null. With one present, a
                // NullReferenceException falls to the general handler below and keeps its own
                // message.
                throw new ExternalTaskException("Server not connected to RabbitMQ");
            }
            catch (Exception e)
            {
                // Only the message survives; the original exception type and stack are not
                // attached.
                throw new ExternalTaskException(e.Message);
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
            catch (Exception e)
            {
                throw new ExternalTaskException(e.Message);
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
            catch (Exception e)
            {
                throw new ExternalTaskException(e.Message);
            }
        }
    }
}
