/*
 * Keeps a caching layer current from Redis callbacks: each processed changeset is added to the
 * cache, while all other notifications are ignored, with the task-returning ones completing at
 * once.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    internal class CachingLayerRedisCallbackListener : IRedisCallbackListener
    {
        private readonly ICachingLayer _cachingLayer;

        public CachingLayerRedisCallbackListener(ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;
        }

        public Task OnChangesetProcessedAsync(DChangeset changeset)
        {
            // The cache task is returned rather than awaited here, so the Redis caller sees its
            // completion and any exception it throws.
            return _cachingLayer.AddChangesetToCacheAsync(changeset);
        }

        public void OnMetadataChanged(DMetadataChangeset data){}

        public Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            return Task.CompletedTask;
        }

        public Task OnPeopleChangedAsync(PersonChangeset data)
        {
            return Task.CompletedTask;
        }

        public void OnNotification(RedisNotificationData data){}

        public void OnCustomNotification(RedisCustomNotificationData data){}

        public void OnRuleMatched(RedisRuleData data){}

        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data){}
    }
}
