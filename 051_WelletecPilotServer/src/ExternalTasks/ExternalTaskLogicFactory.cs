/*
 * Chooses how external tasks are processed for one database. When a queue manager is present, it
 * builds a sequence publisher and subscribes it to the shared task-update observable. It then
 * wraps that publisher, the database manager and the queue manager in ExternalTaskLogic. Without a
 * queue manager it falls back to BimCommandServicePretender over the server command service.
 */
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.ExternalTasks.BimPretender;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using Welletec.Pilot.Server.ServerCommandApi;

namespace Welletec.Pilot.Server.ExternalTasks
{
    class ExternalTaskLogicFactory
    {
        private readonly IExternalTasksQueueManager _queueManager;
        private readonly IServerCommandService _serverCommandApi;

        private readonly ExternalTaskUpdaterObservable _tasksObservable;
        private readonly IExternalTasksDbManager _externalTasksDbManager;
        private readonly string _databaseName;

        public ExternalTaskLogicFactory(IExternalTasksQueueManager queueManager, IServerCommandService serverCommandApi, ExternalTaskUpdaterObservable tasksObservable, IExternalTasksDbManager externalTasksDbManager, string databaseName)
        {
            _queueManager = queueManager;
            _serverCommandApi = serverCommandApi;
            _tasksObservable = tasksObservable;
            _externalTasksDbManager = externalTasksDbManager;
            _databaseName = databaseName;
        }

        /// <summary>
        /// The publisher is subscribed before the logic is returned, so any update raised through
        /// the observable after this call already reaches it.
        /// </summary>
        public IExternalTaskLogic CreateExternalTaskLogic()
        {
            if (_queueManager != null)
            {
                var sequencePublisher = new ExternalTasksSequencePublisher(_externalTasksDbManager, _queueManager, _databaseName);
                _tasksObservable.SubscribeObserver(sequencePublisher);
                return new ExternalTaskLogic(sequencePublisher, _externalTasksDbManager, _queueManager);
            }
            return new BimCommandServicePretender(_serverCommandApi);
        }
    }
}
