/*
 * Publishes external tasks to the queue while holding back grouped tasks. A task whose group
 * already has more than one in-progress task is not published. When a task reaches a complete
 * state, the first waiting task of its group is published.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Extensions;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.ExternalTasks.Database;

namespace Welletec.Pilot.Server.ExternalTasks.Sequence
{
    public class ExternalTasksSequencePublisher : IExternalTaskPublisher, IExternalTaskUpdateObserver
    {
        private readonly IExternalTasksDbManager _externalTasksDbManager;
        private readonly IExternalTaskPublisher _publisher;

        public ExternalTasksSequencePublisher(IExternalTasksDbManager externalTasksDbManager, IExternalTasksQueueManager queueManager, string databaseName)
        {
            _externalTasksDbManager = externalTasksDbManager;
            _publisher = queueManager.GetPublisher(databaseName);
        }

        public async Task PublishToQueueAsync(INExternalTask externalTask)
        {
            if (externalTask.GroupId != null)
            {
                var activeTasksInGroup =
                    await _externalTasksDbManager.LoadExternalTasksByStateAndGroupIdAsync(
                        ExternalTaskState.InProgress, externalTask.GroupId.Value);

                // Publication is skipped only when more than one in-progress task exists in the
                // group. A count of 1 still publishes; a count of 2 holds this task back for
                // TaskUpdatedAsync to release later.
                if (activeTasksInGroup.Count > 1)
                    return;
            }
            
            await _publisher.PublishToQueueAsync(externalTask);
        }

        public async Task TaskUpdatedAsync(INExternalTask externalTask)
        {
            if (externalTask.IsCompleteState())
            {
                var task = await _externalTasksDbManager.GetExternalTaskAsync(externalTask.Id);
                // A completed task without a group has nothing to release.
                if (task.GroupId == null)
                    return;

                var waitingTask = await _externalTasksDbManager.LoadFirstWaitingExternalTasksInGroupAsync(task.GroupId.Value);
                if (waitingTask != null)
                    await _publisher.PublishToQueueAsync(waitingTask);
            }
        }
    }
}
