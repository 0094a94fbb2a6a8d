/*
 * Keeps the URL handler settings in step across nodes through Redis. InitializeAsync subscribes
 * this object to Redis change events, and _subscription stays null until it has been called. When
 * a node sets new parameters, it stores them in memory, saves the configuration and then publishes
 * a change notice. Listeners answer in OnChange by reading the configuration back from the config
 * database and copying only its URL handler part. A reader-writer lock orders those updates
 * against GetUrlHandlers. Saving before notifying means a node that reacts to the notice reads the
 * saved data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.PostgresConnector;

namespace Welletec.Pilot.Server.Config
{
    class UrlHandlerConfigurationScale : IUrlHandlerConfiguration, 
        IStartupInitializable, 
        IRedisUrlHandlerConfigurationChangedListener
    {
        private readonly IConfiguration _settings;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IConfigDatabaseReader _reader;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
        private IDisposable _subscription;
        
        public UrlHandlerConfigurationScale(IConfiguration settings, IRedisEventsManager redisEventsManager, IConfigDatabaseReader reader)
        {
            _settings = settings;
            _redisEventsManager = redisEventsManager;
            _reader = reader;
        }
        
        public Task InitializeAsync()
        {
            // The returned handle is kept so Dispose can end the subscription.
            _subscription = _redisEventsManager.Subscribe(this);
            return Task.CompletedTask;
        }

        public void OnChange()
        {
            _locker.EnterWriteLock();
            try
            {
                // Reads the whole stored configuration but takes over only
                // UrlHandlerServiceParameters, so other in-memory settings are not overwritten.
                var config = _reader.ReadConfig();
                _settings.Configuration.UrlHandlerServiceParameters = config.UrlHandlerServiceParameters;
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        public IEnumerable<IUrlHandler> GetUrlHandlers()
        {
            _locker.EnterReadLock();
            try
            {
                // Hands back the live collection, and callers enumerate it outside the lock.
                return _settings.Configuration.UrlHandlerServiceParameters.UrlHandlers;
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        public void SetUrlHandlerParameters(UrlHandlerServiceParameters urlHandlerParameters)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.UrlHandlerServiceParameters = urlHandlerParameters;
                _settings.Save();
                // Sent only after Save returns. If Save throws, no notification goes out.
                _redisEventsManager.NotifyUrlHandlerConfigurationChanged();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        public void Dispose()
        {
            _locker.Dispose();
            // The null check covers a Dispose that runs before InitializeAsync has subscribed.
            _subscription?.Dispose();
        }
    }
}
