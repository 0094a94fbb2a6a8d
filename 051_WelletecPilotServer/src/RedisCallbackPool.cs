/*
 * Subscribes one database to its Redis publish/subscribe channels and turns each message received
 * into a call on the local callback pool or the notifier, tagged with the database name. The
 * constructor only gets the seven channels from the database's Redis connection; nothing arrives
 * until StartListen subscribes this instance. Dispose unsubscribes it again, which is how
 * ChangesProcessorManager takes a database down. Each Notify overload handles the message type of
 * one channel.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using System;

namespace Welletec.Pilot.Server
{
    class RedisCallbackPool : IRedisListener<DChangeset>, IRedisListener<DMetadataChangeset>,
        IRedisListener<OrganisationUnitChangeset>, IRedisListener<PersonChangeset>,
        IRedisListener<RedisDto<DNotificationChangeset>>, IRedisListener<CustomNotificationRedisDto>,
        IRedisListener<Guid>,
        IDisposable
    {
        private readonly ICallbackPool _callbackPool;
        private readonly INotifier _notifier;
        private readonly IRedisPubSub<DChangeset> _changeSetChannel;
        private readonly IRedisPubSub<DMetadataChangeset> _metaChangeSetChannel;
        private readonly IRedisPubSub<OrganisationUnitChangeset> _orgUnitsChangeChannel;
        private readonly IRedisPubSub<PersonChangeset> _personChangeChannel;
        private readonly IRedisPubSub<RedisDto<DNotificationChangeset>> _personNotificationChannel;
        private readonly IRedisPubSub<CustomNotificationRedisDto> _customChannel;
        private readonly IRedisPubSub<Guid> _objectAccessChangedChannel;
        private readonly string _databaseName;
        private readonly IDatabase _database;

        public RedisCallbackPool(ICallbackPool callbackPool, IDatabase database, INotifier notifier)
        {
            _callbackPool = callbackPool;
            _notifier = notifier;
            var redisConnection = database.RedisConnection;
            _changeSetChannel = redisConnection.GetCustomPubSub<DChangeset>();
            _metaChangeSetChannel = redisConnection.GetCustomPubSub<DMetadataChangeset>();
            _orgUnitsChangeChannel = redisConnection.GetCustomPubSub<OrganisationUnitChangeset>();
            _personChangeChannel = redisConnection.GetCustomPubSub<PersonChangeset>();
            _personNotificationChannel = redisConnection.GetCustomPubSub<RedisDto<DNotificationChangeset>>();
            _customChannel = redisConnection.GetCustomPubSub<CustomNotificationRedisDto>();
            // Access changes use a channel given by name that carries a bare Guid; the other
            // channels are obtained by message type alone.
            _objectAccessChangedChannel = redisConnection.GetCustomPubSub<Guid>("AccessChangedByGuid");

            _databaseName = database.Name;
            _database = database;
        }

        public void StartListen()
        {
            _changeSetChannel.Subscribe(this);
            // Full changesets are also delivered to the database's search index updater, in
            // addition to this instance.
            _changeSetChannel.Subscribe(_database.ServerSearchIndexUpdater);
            _metaChangeSetChannel.Subscribe(this);
            _orgUnitsChangeChannel.Subscribe(this);
            _personChangeChannel.Subscribe(this);
            _personNotificationChannel.Subscribe(this);
            _customChannel.Subscribe(this);
            _objectAccessChangedChannel.Subscribe(this);
        }

        public void StopListen()
        {
            _changeSetChannel.UnSubscribe(this);
            _metaChangeSetChannel.UnSubscribe(this);
            _orgUnitsChangeChannel.UnSubscribe(this);
            _personChangeChannel.UnSubscribe(this);
            _personNotificationChannel.UnSubscribe(this);
            _customChannel.UnSubscribe(this);
            _objectAccessChangedChannel.UnSubscribe(this);
        }

        #region IRedisListener Implementation

        public void Notify(DChangeset notification)
        {
            _callbackPool.NotifyChangeset(_databaseName, notification);
        }

        public void Notify(DMetadataChangeset notification)
        {
            _callbackPool.NotifyChangeset(_databaseName, notification);
        }

        public void Notify(OrganisationUnitChangeset notification)
        {
            _callbackPool.NotifyChangeset(_databaseName, notification);
        }

        public void Notify(PersonChangeset notification)
        {
            _callbackPool.NotifyChangeset(_databaseName, notification);
        }

        /// <summary>
        /// These messages go to the notifier rather than the callback pool, passing the DTO's Id
        /// and Item.
        /// </summary>
        public void Notify(RedisDto<DNotificationChangeset> notification)
        {
            _notifier.Notify(_databaseName, notification.Id, notification.Item);
        }

        public void Notify(CustomNotificationRedisDto notification)
        {
            // The filter reports, for each token, whether the database's custom notification
            // manager lists it as subscribed to this notification's name. The check runs whenever
            // the pool calls the filter, not here.
            _callbackPool.NotifyCustomNotification(_databaseName, notification.Name, token => _database.CustomNotificationManager.IsSubscribed(notification.Name, token), notification.Data);
        }

        /// <summary>
        /// The Guid is the id of the object whose access changed.
        /// </summary>
        public void Notify(Guid notification)
        {
            _callbackPool.NotifyAccessChangeset(_databaseName, notification);
        }
        #endregion

        /// <summary>
        /// Disposing only stops listening; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            StopListen();
        }
    }
}
