/*
 * Applies a changeset through a logic object from the factory, then passes the outcome on to
 * cluster notification, the search index, rule matching, per-person notifications and server
 * extension handlers. An AutomationNotifier is registered under the changeset's identity before
 * the change runs. SendNotificationsAsync later reads that same notifier back and clears it, and
 * if the change yields no result it is cleared at once. Derived processors share the protected
 * fields and reuse SendNotificationsAsync for their own entry points.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;

namespace Welletec.Pilot.Server;

internal class ChangeProcessorBase
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ChangeProcessorBase));
    protected readonly IDatabase _database;
    protected readonly IDatabaseLogicFactory _databaseLogicFactory;
    protected readonly INotificationServiceRegistry _notificationService;
    protected readonly ChangeRuleProcessor _changeRuleProcessor;
    private readonly IPersonNotifier _personNotifier;

    public ChangeProcessorBase(IDatabase database, IDatabaseLogicFactory databaseLogicFactory,
        INotificationServiceRegistry notificationService, IRulesContainer rules, IPersonNotifier personNotifier)
    {
        _database = database;
        _databaseLogicFactory = databaseLogicFactory;
        _notificationService = notificationService;
        // Each processor builds its own rule processor from the database and the rules it was
        // given, rather than sharing one.
        _changeRuleProcessor = new ChangeRuleProcessor(_database, rules);
        _personNotifier = personNotifier;
    }

    public async Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, string address, IUserActionLogger journal)
    {
        var person = _database.People[changesetData.CreatorId];
        var automationNotifier = new AutomationNotifier();
        // The same instance is registered under both interfaces and keyed by the changeset
        // identity, so the GetService<IAutomationNotifierExt> call in SendNotificationsAsync finds
        // this object.
        _database.AutomationServiceProvider.RegisterService<IAutomationNotifierExt>(automationNotifier, changesetData.Identity);
        _database.AutomationServiceProvider.RegisterService<IAutomationNotifier>(automationNotifier, changesetData.Identity);

        var logic = _databaseLogicFactory.Create(_database);
        var answer = await logic.ChangeAsync(changesetData, person, address);

        // SendNotificationsAsync is not awaited, so the answer may be returned while notifications
        // are still running; that method clears both registrations itself when it finishes.
        if (answer.Result != null)
            SendNotificationsAsync(answer.Result, changesetData, person, changesetData.Identity);
        else
        {
            // With no result there is nothing to notify, so the registrations are removed here to
            // avoid leaving them keyed by this identity.
            _database.AutomationServiceProvider.ClearService<IAutomationNotifierExt>(changesetData.Identity);
            _database.AutomationServiceProvider.ClearService<IAutomationNotifier>(changesetData.Identity);
        }
        return answer;
    }

    protected async Task SendNotificationsAsync(DatabaseChangeResult result, DChangesetData changeset, INPerson person, Guid changesetIdentity)
    {
        _notificationService.NotifyChangeset(_database.Name, result.Changeset.Dto);

        // Rebuilds the changeset data with the changes as stored in result.Changes rather than the
        // submitted ones, and stamps the stored changeset id, which the search update and rule
        // processing use.
        var resultChangesetData = new DChangesetData(changeset.Identity, changeset.Created, changeset.CreatorId, changeset.Reason
            , result.Changes.Select(x => x.Dto), changeset.Source);
        resultChangesetData.Id = result.Changeset.Id;

        // The search index is brought up to this changeset before the rules are matched against
        // it.
        await _database.SearchesHostUpdater.UpdateAsync(resultChangesetData);

        var rulesIds = await _changeRuleProcessor.ProcessAsync(resultChangesetData);
        foreach (var ruleId in rulesIds)
        {
            _notificationService.NotifyRuleMatched(_database.Name, ruleId, resultChangesetData);
        }

        var databaseBackend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
        var notificationCreator = new ServerNotificationCreator(databaseBackend);
        // The result maps person ids to their changes; each value is wrapped with the changeset id
        // and delivered through NotifyAsync.
        var personNotification = await notificationCreator.ProcessChangesAsync(result.Changes, result.Changeset.Id);
        foreach (var notify in personNotification)
        {
            await NotifyAsync(notify.Key, new DNotificationChangeset(notify.Value, result.Changeset.Id));
        }

        // Fetches the notifier that was registered before the change ran, so notifications
        // gathered by automation during the change become per-person notifications.
        var automationNotifier = _database.AutomationServiceProvider.GetService<IAutomationNotifierExt>(changesetIdentity);
        var automationNotifications = notificationCreator.ProcessAutomationNotifications(automationNotifier, result.Changeset.Id);
        foreach (var notify in automationNotifications)
        {
            await NotifyAsync(notify.Key, new DNotificationChangeset(notify.Value, result.Changeset.Id));
        }

        // The clearing comes after both loops, so an exception in any earlier step skips it.
        _database.AutomationServiceProvider.ClearService<IAutomationNotifierExt>(changeset.Identity);
        _database.AutomationServiceProvider.ClearService<IAutomationNotifier>(changeset.Identity);
    }

    private async Task NotifyAsync(int personId, DNotificationChangeset notification)
    {
        // The person notifier runs first, and an exception from it propagates. Each extension
        // handler's exception is logged and swallowed, so one failing handler does not stop the
        // others.
        await _personNotifier.NotifyAsync(_database.Name, personId, notification);

        foreach (var handler in _database.ServerExtensionManager.Resolve<INotificationHandler<DNotificationChangeset>>())
        {
            try
            {
                await handler.HandleAsync(personId, notification);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }

}
