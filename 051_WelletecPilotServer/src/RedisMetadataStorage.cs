/*
 * Subscribes a metadata storage to Redis callbacks and routes changeset, metadata-version,
 * organisation-unit and people notifications into the base class's watermark-checked update paths.
 * Notification, custom-notification, rule and settings callbacks are ignored. Dispose ends the
 * subscription before clearing the base listeners.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    internal class RedisMetadataStorage : MetadataStorage, IRedisCallbackListener, IDisposable
    {
        private readonly IDisposable _redisCallbackSubscription;

        public RedisMetadataStorage(ICachingLayer cachingLayer, IRedisDatabaseManager redisManager)
            : base(cachingLayer)
        {
            // The subscription is made after the base constructor has loaded people and units, so
            // early callbacks find the dictionaries populated.
            _redisCallbackSubscription = redisManager.Subscribe(this);
        }

        public Task OnChangesetProcessedAsync(DChangeset data)
        {
            OnLastChangesetChanged(data);
            return Task.CompletedTask;
        }

        public void OnMetadataChanged(DMetadataChangeset data)
        {
            OnMetadataVersionChanged(data.Version);
        }

        public async Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            // The notification carries only a change id; the base class compares it with its
            // watermark and loads the actual records itself.
            await OnOrganisationUnitsChangedInternalAsync(data.LastChangeId);
        }

        public async Task OnPeopleChangedAsync(PersonChangeset data)
        {
            await OnPeopleChangedInternalAsync(data.LastChangeId);
        }

        public void OnNotification(RedisNotificationData data) { }
        public void OnCustomNotification(RedisCustomNotificationData data) { }
        public void OnRuleMatched(RedisRuleData data) { }
        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data) { }

        /// <summary>
        /// The new keyword hides the base Dispose, so a call through a MetadataStorage-typed
        /// reference runs only the base version.
        /// </summary>
        public new void Dispose()
        {
            _redisCallbackSubscription.Dispose();
            base.Dispose();
        }
    }
}
