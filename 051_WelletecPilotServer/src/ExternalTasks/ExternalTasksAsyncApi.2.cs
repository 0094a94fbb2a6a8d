/*
 * Per-database entry point for external tasks. The constructor resolves the caller's database and
 * creates one update observable. That observable is shared between a new database manager and the
 * task logic built by the factory. Queries go straight to the database manager. Create, update and
 * cancel go through the task logic, which is either queue-backed or the pretender.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.ExternalTasks.Sequence;

namespace Welletec.Pilot.Server.ExternalTasks
{
    class ExternalTasksAsyncApi : IExternalTasksAsyncApi
    {
        private readonly IExternalTaskLogic _taskLogic;
        private readonly IExternalTasksDbManager _externalTasksDbManager;

        public ExternalTasksAsyncApi(IDatabaseManager databaseManager, IAuthenticationObject authApi)
        {
            // The database is chosen by the name held in the authentication object, so each
            // instance serves exactly one database.
            var database = databaseManager.GetDatabase(authApi.DatabaseName);
            var tasksObservable = new ExternalTaskUpdaterObservable();
            // The database manager must exist before the factory runs. The factory receives it,
            // and the publisher it builds is subscribed to the observable this manager was given.
            _externalTasksDbManager = new ExternalTasksDbManager(database.ServerStoragePool, tasksObservable);
            _taskLogic = new ExternalTaskLogicFactory(database.ExternalTasksQueueManager, database.ServerCommandService, tasksObservable, 
                _externalTasksDbManager, database.Name).CreateExternalTaskLogic();
        }

        public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart,
            DateTime dateCreatedEnd, int limit, int offset)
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
