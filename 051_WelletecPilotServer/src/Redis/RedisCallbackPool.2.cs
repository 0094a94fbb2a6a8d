/*
 * Receives messages from the database's Redis manager and hands each one to the local notification
 * services, tagged with this database's name. The subscription is made in the constructor and
 * ended in Dispose. Processed changesets go to the general service. Changes to people,
 * organisation units and metadata go to both the general and the admin service, and personal
 * notifications go to the person notifier.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Redis
{
    /// <summary>
    /// Принимает запросы от redis и передает их клиентам.
    /// </summary>
    internal class RedisCallbackPool : IRedisCallbackListener, IDisposable
    {
        private readonly INotificationService _notificationService;
        private readonly IAdminNotificationService _adminCallbackPool;
        private readonly IPersonNotifier _notifier;
        private readonly IDatabase _database;
        private readonly IDisposable _redisCallbackSubscription;

        public RedisCallbackPool(INotificationService notificationService,
            IAdminNotificationService adminCallbackPool,
            IDatabase database,
            IPersonNotifier notifier)
        {
            _notificationService = notificationService;
            _adminCallbackPool = adminCallbackPool;
            _notifier = notifier;
            _database = database;

            // Subscribes last, after every field that the callbacks read has been set.
            _redisCallbackSubscription = _database.RedisManager.Subscribe(this);
        }

        public Task OnChangesetProcessedAsync(DChangeset data)
        {
            // Processed changesets reach only the general service, not the admin one.
            _notificationService.NotifyChangeset(_database.Name, data);
            return Task.CompletedTask;
        }

        public Task OnPeopleChangedAsync(PersonChangeset data)
        {
            _notificationService.NotifyChangeset(_database.Name, data);
            _adminCallbackPool.NotifyChangeset(_database.Name, data);
            return Task.CompletedTask;
        }

        public Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            _notificationService.NotifyChangeset(_database.Name, data);
            _adminCallbackPool.NotifyChangeset(_database.Name, data);
            return Task.CompletedTask;
        }

        public void OnMetadataChanged(DMetadataChangeset data)
        {
            _notificationService.NotifyChangeset(_database.Name, data);
            _adminCallbackPool.NotifyChangeset(_database.Name, data);
        }

        public void OnNotification(RedisNotificationData data)
        {
            // The task from NotifyAsync is not awaited, so this returns before that call's work
            // finishes.
            _notifier.NotifyAsync(_database.Name, data.PersonId, data.Changeset);
        }

        public void OnCustomNotification(RedisCustomNotificationData data)
        {
            // For each token, the predicate asks the database's CustomNotificationManager whether
            // that token is subscribed to this notification's name.
            _notificationService.NotifyCustomNotification(_database.Name, data.Name, token => _database.CustomNotificationManager.IsSubscribed(data.Name, token), data.Data);
        }

        public void OnRuleMatched(RedisRuleData data)
        {
            _notificationService.NotifyRuleMatched(_database.Name, data.RuleId, data.ChangesetData);
        }

        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data)
        {
            // The database name comes from the message itself, not from _database.
            _notificationService.NotifySettingsChangeset(data.Database, data.Logins, data.SettingsChange);
        }

        public void Dispose()
        {
            // Null-conditional, so Dispose does not throw when Subscribe returned null.
            _redisCallbackSubscription?.Dispose();
        }
    }
}
