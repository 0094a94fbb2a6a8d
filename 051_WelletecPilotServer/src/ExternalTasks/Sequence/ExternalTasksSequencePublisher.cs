/*
 * Publishes external tasks to the database's queue while keeping the tasks of one group in
 * sequence. A new task in a group is held back when the group already has progressing tasks. As an
 * update observer, the class publishes the first waiting task of a group when a grouped task
 * reaches a complete state.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Extensions;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.ExternalTasks.Database;
using System.Threading.Tasks;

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
                // Example: a grouped task whose group shows two Progressing tasks in the database
                // is not published; with zero or one it is. Tasks without a group are always
                // published.
                var sameGroupProgressingTasks = await _externalTasksDbManager.LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState.Progressing, (System.Guid)externalTask.GroupId);
                if (sameGroupProgressingTasks.Count > 1)
                {
                    return;
                }
            }
            await _publisher.PublishToQueueAsync(externalTask);
        }

        public async Task TaskUpdatedAsync(INExternalTask externalTask)
        {
            if (externalTask.IsCompleteState())
            {
                // The group is read from the stored record rather than from the update. The
                // waiting task goes directly to the underlying publisher, skipping the
                // progressing-count check above.
                DExternalTask taskFromDb = await _externalTasksDbManager.GetExternalTaskAsync(externalTask.Id);
                if (taskFromDb.GroupId == null)
                    return;
                DExternalTask waitingTask = await _externalTasksDbManager.LoadFirstWaitingExternalTasksInGroupAsync((System.Guid)taskFromDb.GroupId);
                if (waitingTask != null)
                {
                    await _publisher.PublishToQueueAsync(waitingTask);
                }
            }
        }
    }
}
