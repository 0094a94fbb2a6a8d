using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The intention of this class is to reduce number of roundtrips between transport and storage components
    /// when FederationServer is used as a transport component.
    /// If storage is not changed CacheStorage uses cached values otherwise new data is loaded from storage component
    /// </summary>
    internal class RedisCacheStorage : CacheStorage, IRedisCallbackListener
    {
        /// <summary>
        /// Keeps the local cache in step with changes announced on the shared bus by other servers.
        /// </summary>
        private readonly IRedisManager _redisManager;

        public RedisCacheStorage(IServerStoragePool serverStoragePool, IRedisManager redisManager)
            : base(serverStoragePool)
        {
            _redisManager = redisManager;
            // Registering in the constructor means bus callbacks may arrive before the caller
            // finishes setup.
            _redisManager.AddListener(this);
        }

        public void OnChangesetProcessed(DChangeset data)
        {
            OnLastChangesetChanged(data);
        }

        public void OnMetadataChanged(DMetadataChangeset data)
        {
            OnMetadataVersionChanged(data.Version);
        }

        public void OnOrgUnitsChanged(OrganisationUnitChangeset data)
        {
            OnOrganisationUnitsChanged(data.Changed);
        }

        public void OnPeopleChanged(PersonChangeset data)
        {
            // Forwards to the base method, which takes a sequence of people and is hidden by this
            // overload.
            base.OnPeopleChanged(data.Changed);
        }

        public void OnAccessChanged(Guid objectId)
        {
        }

        public void OnNotifications(RedisNotificationData data)
        {
        }

        public void OnCustomNotifications(RedisCustomNotificationData data)
        {
        }

        /// <summary>
        /// Hides rather than overrides Dispose, so disposing through ICacheStorage or a
        /// CacheStorage reference skips removing the bus listener.
        /// </summary>
        public new void Dispose()
        {
            _redisManager.RemoveListener(this);
            base.Dispose();
        }
    }
}
