/*
 * Receives the messages published through Redis for a database and passes them on to this server's
 * notification services. The constructor subscribes this object to the database's Redis manager,
 * so callbacks can arrive from then on; Dispose ends that subscription. Each callback forwards its
 * payload under this database's name. Settings changes are the exception: they carry their own
 * database name.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Redis
{
    class RedisCallbackPool : IRedisCallbackListener, IDisposable
    {
        private readonly INotificationService _notificationService;
        private readonly IAdminNotificationService _adminCallbackPool;
        private readonly IPersonNotifier _notifier;
        private readonly IDatabase _database;
        private readonly IDisposable _redisCallbackSubscription;

        public RedisCallbackPool(INotificationService notificationService, IAdminNotificationService adminCallbackPool, IDatabase database, IPersonNotifier notifier)
        {
            _notificationService = notificationService;
            _adminCallbackPool = adminCallbackPool;
            _notifier = notifier;
            _database = database;
            _redisCallbackSubscription = _database.RedisManager.Subscribe(this);
        }

        public Task OnChangesetProcessedAsync(DChangeset data)
        {
            // Document changesets go only to the client notification service. The people,
            // organisation unit and metadata changes below also go to the administrator pool.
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
            _notifier.NotifyAsync(_database.Name, data.PersonId, data.Changeset);
        }

        public void OnCustomNotification(RedisCustomNotificationData data)
        {
            // The predicate checks a token against this database's custom notification
            // subscriptions for the notification's name. The notification service decides which
            // tokens to check.
            _notificationService.NotifyCustomNotification(_database.Name, data.Name, token => _database.CustomNotificationManager.IsSubscribed(data.Name, token), data.Data);
        }

        public void OnRuleMatched(RedisRuleData data)
        {
            _notificationService.NotifyRuleMatched(_database.Name, data.RuleId, data.ChangesetData);
        }

        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data)
        {
            // Uses the database name carried in the message, not _database.Name.
            _notificationService.NotifySettingsChangeset(data.Database, data.Logins, data.SettingsChange);
        }

        public void Dispose()
        {
            // The null check covers a Subscribe call that returned null.
            _redisCallbackSubscription?.Dispose();
        }
    }
}
