/*
 * Coordinates external tasks between a database store and a queue: creation validates, saves, then
 * publishes; updating validates and saves only; cancelling cancels in the database, then in the
 * queue.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.Security;

namespace Welletec.Pilot.Server;

public class ExternalTaskLogic : IExternalTaskLogic
{
    private readonly IExternalTasksDbManager _externalTasksDbManager;
    private readonly IExternalTasksQueueManager _queueManager;
    private readonly IExternalTaskPublisher _publisher;

    public ExternalTaskLogic(IExternalTaskPublisher publisher, IExternalTasksDbManager externalTasksDbManager, IExternalTasksQueueManager queueManager)
    {
        _externalTasksDbManager = externalTasksDbManager;
        _queueManager = queueManager;
        _publisher = publisher;
    }

    public async Task CreateExternalTaskAsync(DExternalTask task)
    {
        PersistedInputValidator.Validate(task);
        // Saving comes before publishing, so a failed save throws before anything reaches the
        // queue.
        await _externalTasksDbManager.CreateExternalTaskAsync(task);
        await _publisher.PublishToQueueAsync(task);
    }

    public async Task UpdateExternalTaskAsync(DExternalTask task)
    {
        PersistedInputValidator.Validate(task);
        await _externalTasksDbManager.UpdateExternalTaskAsync(task);
    }

    public async Task CancelTaskAsync(Guid taskId)
    {
        // If the database cancel throws, the queue cancel is never attempted.
        await _externalTasksDbManager.CancelTaskAsync(taskId);
        await _queueManager.CancelTaskAsync(taskId);
    }
}
