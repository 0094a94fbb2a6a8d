/*
 * Processes a changeset submitted by an authenticated client. The caller's endpoint address and
 * person come from the authentication object, an AutomationNotifier is registered under the
 * changeset identity, and the change is applied by a logic object from the factory.
 * OnDatabaseChangeResult then branches on the answer. On error it records an error metric, reports
 * the error to the client callback and clears the registrations. On success it records completion,
 * tells the client, signals the database changeset listener and starts the base class's
 * notification path.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server;

internal class ChangesetProcessor : ChangeProcessorBase, IChangesetProcessor, IDatabaseChangeResultListener
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(ChangesetProcessor));
    private readonly IAuthenticationObject _auth;
    private readonly IMetricsEventsInvoker _metricsEvents;
    
    protected readonly IServerCallback _callback;

    
    public ChangesetProcessor(IDatabase database, IDatabaseLogicFactory databaseLogicFactory,
                              IAuthenticationObject auth, IServerCallback callback,
                              INotificationServiceRegistry notificationService, IRulesCollection rules, IPersonNotifier personNotifier,
        IMetricsEventsInvoker metricsEvents)
        : base(database, databaseLogicFactory, notificationService, rules, personNotifier)
    {
        _callback = callback;
        _auth = auth;
        _metricsEvents = metricsEvents;
    }

    public async Task ChangeAsync(DChangesetData changesetData)
    {
        string address = _auth.EndPoint.Address.ToString();
        var databaseLogic = _databaseLogicFactory.Create(_database);
        var automationNotifier = new AutomationNotifier();
        _database.AutomationServiceProvider.RegisterService<IAutomationNotifierExt>(automationNotifier, changesetData.Identity);
        _database.AutomationServiceProvider.RegisterService<IAutomationNotifier>(automationNotifier, changesetData.Identity);
        var result = await databaseLogic.ChangeAsync(changesetData, _auth.Person, address);

        // The result is handled within the same call; the method is also public as
        // IDatabaseChangeResultListener.
        OnDatabaseChangeResult(result, changesetData);
    }

    public void OnDatabaseChangeResult(DatabaseAnswer<DatabaseChangeResult> result, DChangesetData changeset)
    {
        if (result.Error != null)
        {
            // The deserialized exception is used only for the metric and the log; the callback
            // receives the raw error as it came.
            var e = ProtoExceptionInfo.Deserialize(result.Error);
            // The error branch keys the metric on result.Identity, while the success branch uses
            // changeset.Identity.
            _metricsEvents.RaiseOnChangeset(result.Identity, ChangesetStatus.Error, e);
            _callback.NotifyChangeAsyncError(result.Identity, result.Error);
            _logger.Error("Database change result error: ", e);
            _database.AutomationServiceProvider.ClearService<IAutomationNotifierExt>(changeset.Identity);
            _database.AutomationServiceProvider.ClearService<IAutomationNotifier>(changeset.Identity);
        }
        else
        {
            _metricsEvents.RaiseOnChangeset(changeset.Identity, ChangesetStatus.Completed, null);
            _callback.NotifyChangeAsyncCompleted(result.Result.Changeset.Dto);
            _database.ChangesetListener.ChangesetCompleted(result.Result.Changeset);
            // Not awaited, so this method returns before notifications finish; the base method
            // clears the automation registrations at its end.
            SendNotificationsAsync(result.Result, changeset, _auth.Person, changeset.Identity);
        }
    }

    /// <summary>
    /// Dispose does nothing, so the factory's dispose calls on this type have no effect.
    /// </summary>
    public void Dispose() { }
}
