/*
 * Applies a client changeset to the database, then fans out what follows from it: a changeset
 * broadcast, a search index update, rule-match notifications, per-person notifications and server
 * extension handlers. ChangeAsync registers one AutomationNotifier under the changeset identity
 * for two interface types before the database logic runs. SendNotificationsAsync later reads that
 * notifier back to build automation notifications. Both registrations are cleared either in the
 * null-result branch of ChangeAsync or at the end of SendNotificationsAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Automation;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.Server.Rules;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Holds the shared dependencies and the post-change notification chain that derived processors
    /// reuse after their own database call.
    /// </summary>
    internal class ChangeProcessorBase
    {
        protected readonly IDatabase _database;
        protected readonly IDatabaseLogicFactory _databaseLogicFactory;
        protected readonly INotificationServiceRegistry _notificationService;
        protected readonly ChangeRuleProcessor _changeRuleProcessor;
        /// <summary>
        /// Delivers each per-person notification before any server extension handler sees it.
        /// </summary>
        private readonly IPersonNotifier _personNotifier;

        public ChangeProcessorBase(IDatabase database,
            IDatabaseLogicFactory databaseLogicFactory,
            INotificationServiceRegistry notificationService,
            IRulesContainer rules, IPersonNotifier personNotifier)
        {
            _database = database;
            _databaseLogicFactory = databaseLogicFactory;
            _notificationService = notificationService;
            // The rule processor is created here from the database and rule set, so each instance
            // has its own.
            _changeRuleProcessor = new ChangeRuleProcessor(_database, rules);
            _personNotifier = personNotifier;
        }

        public async Task<DatabaseAnswer<DatabaseChangeResult>> ChangeAsync(DChangesetData changesetData, string address, Welletec.Pilot.Server.ActionsLogger.IUserActionLogger journal)
        {
            var person = _database.People[changesetData.CreatorId];
            var notifier = new AutomationNotifier();
            // The same notifier object is registered under both interface types, so a lookup
            // through either type for this changeset identity returns the same instance.
            _database.AutomationServiceProvider.RegisterService<Welletec.Pilot.Server.Notifications.IAutomationNotifierExt>(notifier, changesetData.Identity);
            _database.AutomationServiceProvider.RegisterService<Welletec.Pilot.ServerExtensions.SDK.IAutomationNotifier>(notifier, changesetData.Identity);

            // A new database logic object is created for every call and is given the creator and
            // the caller's address.
            var result = await _databaseLogicFactory.Create(_database).ChangeAsync(changesetData, person, address);

            // Notifications are started without being awaited, so the answer returns as soon as
            // the change is applied. When Result is null the two notifier registrations made
            // above are cleared here.
            if (result.Result != null)
                SendNotificationsAsync(result.Result, changesetData, person, changesetData.Identity);
            else
            {
                _database.AutomationServiceProvider.ClearService<IAutomationNotifierExt>(changesetData.Identity);
                _database.AutomationServiceProvider.ClearService<ServerExtensions.SDK.IAutomationNotifier>(changesetData.Identity);
            }

            return result;
        }

        protected async Task SendNotificationsAsync(DatabaseChangeResult result, DChangesetData changeset, INPerson person, Guid changesetIdentity)
        {
            _notificationService.NotifyChangeset(_database.Name, result.Changeset.Dto);
            // The changeset data is rebuilt from the stored changes in the result rather than from
            // the submitted ones, and takes the stored changeset Id. Search, rules and
            // notifications below all use this rebuilt copy.
            var resultChangesetData = new DChangesetData(changeset.Identity, 
                                                         changeset.Created, 
                                                         changeset.CreatorId, 
                                                         changeset.Reason, 
                                                         result.Changes.Select(x => x.Dto), 
                                                         changeset.Source, null) {Id = result.Changeset.Id};
            // The search index update is awaited before any rule is processed.
            await _database.SearchesHostUpdater.UpdateAsync(resultChangesetData);
            // Each rule id returned by the rule processor produces one NotifyRuleMatched call with
            // the rebuilt changeset.
            foreach (var ruleId in await _changeRuleProcessor.ProcessAsync(resultChangesetData))
                _notificationService.NotifyRuleMatched(_database.Name, ruleId, resultChangesetData);

            // The backend acts as the changing person, so the notifications are created from that
            // person's view of the database.
            var backend = new DatabaseBackend(_database, person, new FileStorageHandler(_database.FileArchive));
            var notificationCreator = new ServerNotificationCreator(backend);
            // Each entry pairs a person id (Key) with that person's notification content, and all
            // entries are tagged with the stored changeset Id.
            var notifications = await notificationCreator.ProcessChangesAsync(result.Changes, result.Changeset.Id);
            foreach (var notification in notifications)
                await NotifyAsync(notification.Key, new DNotificationChangeset(notification.Value, result.Changeset.Id));

            // This fetches the notifier registered in ChangeAsync under the same identity, holding
            // whatever the automation code recorded during the change.
            var automationNotifier = _database.AutomationServiceProvider.GetService<IAutomationNotifierExt>(changesetIdentity);
            var automationNotifications = notificationCreator.ProcessAutomationNotifications(automationNotifier, result.Changeset.Id);
            foreach (var notification in automationNotifications)
                await NotifyAsync(notification.Key, new DNotificationChangeset(notification.Value, result.Changeset.Id));

            _database.AutomationServiceProvider.ClearService<IAutomationNotifierExt>(changeset.Identity);
            _database.AutomationServiceProvider.ClearService<ServerExtensions.SDK.IAutomationNotifier>(changeset.Identity);
        }

        /// <summary>
        /// The person notifier runs first and its exceptions propagate. Each extension handler runs
        /// in its own try block, so a failing handler is logged and the remaining handlers still
        /// run.
        /// </summary>
        private async Task NotifyAsync(int personId, DNotificationChangeset notification)
        {
            await _personNotifier.NotifyAsync(_database.Name, personId, notification);

            foreach (var notifier in _database.ServerExtensionManager.Resolve<ServerExtensions.SDK.INotificationHandler<DNotificationChangeset>>())
                try
                {
                    await notifier.HandleAsync(personId, notification);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ChangeProcessorBase));
    }
}
