/*
 * Persists external tasks through the server storage pool. Writes run inside UseWriterAsync
 * callbacks, while reads call the pool's Reader directly and return its task unchanged. Only
 * updates notify the task observers, and only when the writer reports that the update took effect.
 * Creation and cancellation are stored without any notification.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks.Database
{
    class ExternalTasksDbManager : IExternalTasksDbManager
    {
        private readonly ILog _logger = LogManager.GetLogger("ExternalTasksDbManager");
        private readonly IServerStoragePool _storagePool;
        private readonly IExternalTaskUpdaterObservable _tasksObservable;

        public ExternalTasksDbManager(IServerStoragePool storagePool, IExternalTaskUpdaterObservable tasksObservable)
        {
            _storagePool = storagePool;
            _tasksObservable = tasksObservable;
        }

        public async Task CreateExternalTaskAsync(DExternalTask task)
        {
            _logger.Debug($"CreateExternalTaskAsync in Db {task.Id} {task.ObjectId}");

            // The write runs inside the pool's writer callback and is awaited before this method
            // completes.
            await _storagePool.UseWriterAsync(async writer =>
            {
                await writer.CreateExternalTaskAsync(task);
            });
        }

        public async Task UpdateExternalTaskAsync(DExternalTask task)
        {
            // Set inside the callback and read only after UseWriterAsync has been awaited, so it
            // holds the writer's answer.
            var isUpdated = false;
            await _storagePool.UseWriterAsync(async writer =>
            {
                isUpdated = await writer.UpdateExternalTaskAsync(task);
            });

            // A false result from the writer means observers are not told of this task at all.
            if (isUpdated)
                await _tasksObservable.NotifyObserversAsync(task);
        }

        public async Task CancelTaskAsync(Guid taskId)
        {
            await _storagePool.UseWriterAsync(async writer =>
            {
                // Cancellation is stored only; observers are not notified here.
                await writer.CancelExternalTaskAsync(taskId);
            });
        }
        public Task<DExternalTask> GetExternalTaskAsync(Guid taskId)
        {
            // Reads use the shared Reader directly, without a writer callback.
            return _storagePool.Reader.GetExternalTaskAsync(taskId);
        }
        public Task<List<DExternalTask>> LoadExternalTasksAsync(
            string type,
            int? initiatorId,
            DateTime dateCreatedStart,
            DateTime dateCreatedEnd,
            int limit,
            int offset)
        {
            // All filters and paging values are passed to the reader as given; limit and offset
            // are not checked here.
            return _storagePool.Reader.LoadExternalTasksAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset);
        }

        public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid groupId)
        {
            return _storagePool.Reader.LoadExternalTasksByStateAndGroupIdAsync(state, groupId);
        }

        public Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid groupId)
        {
            // Returns the reader's result unchanged for the given group.
            return _storagePool.Reader.LoadFirstWaitingExternalTasksInGroupAsync(groupId);
        }
    }
}
