/*
 * Feeds Redis callbacks into the caching layer. Only a processed changeset has an effect; every
 * other notification is accepted and dropped, and the async ones return an already completed task.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class CachingLayerRedisCallbackListener : IRedisCallbackListener
    {
        private readonly ICachingLayer _cachingLayer;

        public CachingLayerRedisCallbackListener(ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;
        }

        public Task OnChangesetProcessedAsync(DChangeset changeset)
        {
            // The changeset is cached with an empty change list, so no per-object changes enter
            // the cache by this path. The returned task goes straight back to the Redis caller.
            return _cachingLayer.AddChangesetToCacheAsync(changeset, new DChange[0]);
        }

        public void OnMetadataChanged(DMetadataChangeset data)
        {
        }

        public Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            return Task.CompletedTask;
        }

        public Task OnPeopleChangedAsync(PersonChangeset data)
        {
            return Task.CompletedTask;
        }

        public void OnNotification(RedisNotificationData data)
        {
        }

        public void OnCustomNotification(RedisCustomNotificationData data)
        {
        }

        public void OnRuleMatched(RedisRuleData data)
        {
        }

        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data)
        {
        }
    }
}
