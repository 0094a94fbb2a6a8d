/*
 * Serves the external task API for the database named in the caller's authentication object. The
 * constructor resolves that database, builds a database manager and a task logic that share one
 * new observable, and keeps both. Reads go straight to the database manager: listing, filtering by
 * state and group, and fetching by id. Create, update and cancel go through the task logic, which
 * the factory picks by whether the database has a queue manager.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks
{
    class ExternalTasksAsyncApi : IExternalTasksAsyncApi
    {
        private readonly IExternalTaskLogic _taskLogic;
        private readonly IExternalTasksDbManager _externalTasksDbManager;

        /// <summary>
        /// The same observable instance goes to the database manager and to the factory, so the
        /// publisher the factory may subscribe sits on the very observable the manager holds.
        /// </summary>
        public ExternalTasksAsyncApi(IDatabaseManager databaseManager, IAuthenticationObject authApi)
        {
            var databaseProvider = databaseManager.GetDatabase(authApi.DatabaseName);
            var tasksObservable = new ExternalTaskUpdaterObservable();
            _externalTasksDbManager = new ExternalTasksDbManager(databaseProvider.ServerStoragePool, tasksObservable);
            _taskLogic = new ExternalTaskLogicFactory(
                    databaseProvider.ExternalTasksQueueManager,
                    databaseProvider.ServerCommandService,
                    tasksObservable,
                    _externalTasksDbManager,
                    databaseProvider.Name)
                .CreateExternalTaskLogic();
        }

        /// <summary>
        /// Filtering and paging rules belong to the database manager; nothing is checked or
        /// adjusted here.
        /// </summary>
        public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            return _externalTasksDbManager.LoadExternalTasksAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset);
        }

        public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
        {
            return _externalTasksDbManager.LoadExternalTasksByStateAndGroupIdAsync(state, guid);
        }

        public Task<DExternalTask> GetExternalTaskAsync(Guid taskId)
        {
            return _externalTasksDbManager.GetExternalTaskAsync(taskId);
        }

        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            await _taskLogic.CreateExternalTaskAsync(task);
        }

        public async Task UpdateExternalTaskAsync(DExternalTask task)
        {
            await _taskLogic.UpdateExternalTaskAsync(task);
        }

        public async Task CancelTaskAsync(Guid taskId)
        {
            await _taskLogic.CancelTaskAsync(taskId);
        }
    }
}
