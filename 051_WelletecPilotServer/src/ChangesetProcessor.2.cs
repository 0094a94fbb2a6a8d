/*
 * Processes changesets for one authenticated connection. ChangeAsync applies the client's
 * changeset as the connection's person from its remote address, then passes the answer to
 * OnDatabaseChangeResult. That method reports acceptance or rejection to metrics and to the client
 * callback. On success it also informs the database changeset listener and starts the base class
 * notification chain without awaiting it. Here failure is judged by Error, not by a null Result.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Transport;
using log4net;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Also acts as a database change result listener, so answers can reach OnDatabaseChangeResult
    /// without going through ChangeAsync.
    /// </summary>
    internal class ChangesetProcessor : ChangeProcessorBase, IChangesetProcessor, IDatabaseChangeResultListener, IDisposable
    {
        private readonly IAuthenticationObject _auth;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly ILog _logger = LogManager.GetLogger(typeof(ChangesetProcessor));
        /// <summary>
        /// This is the client connection's callback, which receives both the completion and the
        /// error notices.
        /// </summary>
        protected readonly IServerCallback _callback;

        public ChangesetProcessor(IDatabase database,
                                    IDatabaseLogicFactory databaseLogicFactory,
                                    IAuthenticationObject auth,
                                    IServerCallback callback,
                                    INotificationServiceRegistry notificationService,
                                    IRulesCollection rules, IPersonNotifier personNotifier,
                                    IMetricsEventsInvoker metricsEvents)
                                    : base(database, databaseLogicFactory, notificationService, rules, personNotifier)
        {
            _callback = callback;
            _auth = auth;
            _metricsEvents = metricsEvents;
        }

        public async Task ChangeAsync(DChangesetData changesetData)
        {
            // The caller's remote address is taken from the authentication endpoint and is passed
            // on to the database logic.
            var address = _auth.EndPoint.Address.ToString();
            var databaseLogic = _databaseLogicFactory.Create(_database);
            var notifier = new AutomationNotifier();
            _database.AutomationServiceProvider.RegisterService<IAutomationNotifierExt>(notifier, changesetData.Identity);
            _database.AutomationServiceProvider.RegisterService<ServerExtensions.SDK.IAutomationNotifier>(notifier, changesetData.Identity);

            var result = await databaseLogic.ChangeAsync(changesetData, _auth.Person, address);
            OnDatabaseChangeResult(result, changesetData);
        }

        public void OnDatabaseChangeResult(DatabaseAnswer<DatabaseChangeResult> result, DChangesetData changeset)
        {
            // On error the client and metrics get the failure, the automation notifier
            // registrations are cleared and nothing else runs: no changeset listener call and no
            // notifications.
            if (result.Error != null)
            {
                var exception = ProtoExceptionInfo.Deserialize(result.Error);
                _metricsEvents.RaiseOnChangeset(result.Identity, ChangesetStatus.Rejected, exception);
                _callback.NotifyChangeAsyncError(result.Identity, result.Error);
                _logger.Error("Database change result error: ", exception);
                _database.AutomationServiceProvider.ClearService<IAutomationNotifierExt>(changeset.Identity);
                _database.AutomationServiceProvider.ClearService<ServerExtensions.SDK.IAutomationNotifier>(changeset.Identity);
                return;
            }

            // Acceptance is reported under the submitted changeset's identity, while a rejection
            // uses the identity carried by the answer.
            _metricsEvents.RaiseOnChangeset(changeset.Identity, ChangesetStatus.Accepted, null);

            _callback.NotifyChangeAsyncCompleted(result.Result.Changeset.Dto);

            // The changeset listener is told before notifications start, and the client has
            // already been sent the completion notice.
            _database.ChangesetListener.ChangesetCompleted(result.Result.Changeset);
            // The task is discarded, so exceptions inside the notification chain are not observed
            // by this method.
            _ = SendNotificationsAsync(result.Result, changeset, _auth.Person, changeset.Identity);
        }

        public void Dispose()
        {
        }
    }
}
