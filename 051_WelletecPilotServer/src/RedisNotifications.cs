/*
 * Implements IRedisNotifications by publishing each kind of change through a pub/sub handle
 * fetched from the shared Redis connection for that message type. Overloads that take a database
 * name publish exactly what the plain ones do. Access changes go out as a bare Guid under a named
 * pub/sub. Per-person notifications are wrapped in a RedisDto together with the person id.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using CustomNotificationRedisDto = Welletec.Pilot.RedisConnector.Dto.CustomNotificationRedisDto;

namespace Welletec.Pilot.Server
{
    class RedisNotifications : IRedisNotifications
    {
        /// <summary>
        /// Name passed to GetCustomPubSub&lt;Guid&gt; for access changes; it is internal, so other
        /// code in the assembly can refer to the same name.
        /// </summary>
        internal const string ACCESS_CHANGED_GUID = "AccessChangedByGuid";

        /// <summary>
        /// The one connection used by every publish call; each call fetches its pub/sub handle from
        /// it again rather than caching it.
        /// </summary>
        private readonly IRedisConnection _connection;

        public RedisNotifications(IRedisConnection connection)
        {
            _connection = connection;
        }

        public void NotifyChangeset(DChangeset changeset)
        {
            _connection.GetCustomPubSub<DChangeset>().Publish(changeset);
        }

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset)
        {
            _connection.GetCustomPubSub<OrganisationUnitChangeset>().Publish(changeset);
        }

        public void NotifyPersonChangeset(PersonChangeset changeset)
        {
            _connection.GetCustomPubSub<PersonChangeset>().Publish(changeset);
        }

        public void NotifyDMetadataChangeset(DMetadataChangeset changeset)
        {
            _connection.GetCustomPubSub<DMetadataChangeset>().Publish(changeset);
        }

        public void NotifySearchResult(DSearchResult searchResult)
        {
            throw new NotSupportedException();
        }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult)
        {
            throw new NotSupportedException();
        }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset)
        {
            _connection.GetCustomPubSub<DNotificationChangeset>().Publish(changeset);
        }

        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A completed asynchronous change is published exactly like a synchronous changeset,
        /// through the DChangeset pub/sub.
        /// </summary>
        public void NotifyChangeAsyncCompleted(DChangeset changeset)
        {
            NotifyChangeset(changeset);
        }

        public void NotifyChangeAsyncError(Guid identity, Transport.ProtoExceptionInfo exception)
        {
            throw new NotImplementedException();
        }

        public void NotifyAccessChangeset(Guid objectId)
        {
            _connection.GetCustomPubSub<Guid>(ACCESS_CHANGED_GUID).Publish(objectId);
        }

        /// <summary>
        /// The database name is not part of the published message; only the object id is sent, as
        /// in the single-argument overload.
        /// </summary>
        public void NotifyAccessChangeset(string database, Guid objectId)
        {
            NotifyAccessChangeset(objectId);
        }

        /// <summary>
        /// Forwards to the plain overload, so a changeset published with a database name looks the
        /// same to subscribers as one published without it.
        /// </summary>
        public void NotifyChangeset(string database, DChangeset changeset)
        {
            NotifyChangeset(changeset);
        }

        public void NotifyChangeset(string database, PersonChangeset changeset)
        {
            _connection.GetCustomPubSub<PersonChangeset>().Publish(changeset);
        }

        public void NotifyChangeset(string database, OrganisationUnitChangeset changeset)
        {
            _connection.GetCustomPubSub<OrganisationUnitChangeset>().Publish(changeset);
        }

        public void NotifyChangeset(string database, DMetadataChangeset changeset)
        {
            _connection.GetCustomPubSub<DMetadataChangeset>().Publish(changeset);
        }

        public void NotifyChangeset(string database, DSearchResult changeset)
        {
            throw new NotSupportedException();
        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
            _connection.GetCustomPubSub<CustomNotificationRedisDto>().Publish(new CustomNotificationRedisDto(name, data));
        }

        /// <summary>
        /// Publishes the same name and data DTO that the two-argument overload builds.
        /// </summary>
        public void NotifyCustomNotification(string database, string name, Predicate<string> tokenFilter, byte[] data)
        {
            _connection.GetCustomPubSub<CustomNotificationRedisDto>().Publish(new CustomNotificationRedisDto(name, data));
        }

        public void UnregisterCallback(string database)
        {
            throw new NotImplementedException();
        }

        public void UnregisterCallbackLogin(string databaseName, string login)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike NotifyDNotificationChangeset, this pairs the changeset with the person id in a
        /// RedisDto and publishes it through the pub/sub for that wrapper type. Per-person and
        /// general notifications therefore travel as different message types.
        /// </summary>
        public void Notify(string databaseName, int personId, DNotificationChangeset changeset)
        {
            var pub = _connection.GetCustomPubSub<RedisDto<DNotificationChangeset>>();
            var dto = new RedisDto<DNotificationChangeset>(personId, changeset);
            pub.Publish(dto);
        }
    }
}
