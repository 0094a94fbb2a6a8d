/*
 * Stores and reads external tasks through the server storage pool: writes run inside
 * UseWriterAsync callbacks and reads go through the pool's Reader. Only an update notifies
 * observers, and only when the writer reports that the task was actually updated.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.ExternalTasks.Database;

internal class ExternalTasksDbManager : IExternalTasksDbManager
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
        // Logs the task and object ids before the write.
        _logger.Debug($"CreateExternalTaskAsync in Db {task.Id} {task.ObjectId}");
        await _storagePool.UseWriterAsync(async writer => await writer.CreateExternalTaskAsync(task));
    }

    public async Task UpdateExternalTaskAsync(DExternalTask task)
    {
        // Set inside the writer callback and read only after UseWriterAsync completes, so the flag
        // reflects the write result.
        var isUpdated = false;
        await _storagePool.UseWriterAsync(async writer => isUpdated = await writer.UpdateExternalTaskAsync(task));
        // Observers are notified after the writer scope has ended, and not at all when the writer
        // reports that nothing was updated.
        if(isUpdated)
        {
            await _tasksObservable.NotifyObserversAsync(task);
        }
    }

    public async Task CancelTaskAsync(Guid taskId)
    {
        // Cancellation is written without notifying observers, unlike an update.
        await _storagePool.UseWriterAsync(async writer => await writer.CancelExternalTaskAsync(taskId));
    }

    public Task<DExternalTask> GetExternalTaskAsync(Guid taskId)
    {
        return _storagePool.Reader.GetExternalTaskAsync(taskId);
    }

    public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
    {
        return _storagePool.Reader.LoadExternalTasksAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset);
    }

    public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid groupId)
    {
        return _storagePool.Reader.LoadExternalTasksByStateAndGroupIdAsync(state, groupId);
    }

    public Task<DExternalTask> LoadFirstWaitingExternalTasksInGroupAsync(Guid groupId)
    {
        return _storagePool.Reader.LoadFirstWaitingExternalTasksInGroupAsync(groupId);
    }
}
