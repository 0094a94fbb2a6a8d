/*
 * Chooses which external-task logic a database gets. When a queue manager is present, it builds a
 * sequence publisher, registers it with the given update observable and returns queue-backed logic
 * that uses that publisher. Otherwise it returns a pretender that runs on the server command
 * service.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExternalTasks.BimPretender;
using Welletec.Pilot.Server.ExternalTasks.Database;
using Welletec.Pilot.Server.ExternalTasks.Sequence;
using Welletec.Pilot.Server.ServerCommandApi;

namespace Welletec.Pilot.Server.ExternalTasks
{
    internal class ExternalTaskLogicFactory
    {
        private readonly IExternalTasksQueueManager _queueManager;
        private readonly IServerCommandService _serverCommandApi;
        private readonly ExternalTaskUpdaterObservable _tasksObservable;
        private readonly IExternalTasksDbManager _externalTasksDbManager;
        private readonly string _databaseName;

        public ExternalTaskLogicFactory(IExternalTasksQueueManager queueManager, IServerCommandService serverCommandApi,
            ExternalTaskUpdaterObservable tasksObservable, IExternalTasksDbManager externalTasksDbManager, string databaseName)
        {
            _queueManager = queueManager;
            _serverCommandApi = serverCommandApi;
            _tasksObservable = tasksObservable;
            _externalTasksDbManager = externalTasksDbManager;
            _databaseName = databaseName;
        }

        public IExternalTaskLogic CreateExternalTaskLogic()
        {
            if (_queueManager != null)
            {
                var externalTasksSequencePublisher =
                    new ExternalTasksSequencePublisher(_externalTasksDbManager, _queueManager, _databaseName);
                // Callers hand this same observable to the database manager, so subscribing here
                // links the publisher's TaskUpdatedAsync to task updates. Each call of this method
                // adds one more observer.
                _tasksObservable.SubscribeObserver(externalTasksSequencePublisher);

                return new ExternalTaskLogic(externalTasksSequencePublisher, _externalTasksDbManager, _queueManager);
            }

            // A null queue manager selects the pretender, and the publisher, database manager and
            // database name go unused.
            return new BimCommandServicePretender(_serverCommandApi);
        }
    }
}
