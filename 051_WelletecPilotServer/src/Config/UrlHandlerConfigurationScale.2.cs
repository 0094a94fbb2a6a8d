/*
 * Keeps the URL handler settings of a shared IConfiguration in step with other nodes through Redis
 * events. InitializeAsync subscribes this listener. OnChange rereads the configuration from the
 * config database and replaces only the local UrlHandlerServiceParameters. SetUrlHandlerParameters
 * updates locally, saves, then publishes a change notification. A reader-writer lock keeps these
 * replacements from overlapping with reads in GetUrlHandlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// URL handler configuration linked to <c>IConfiguration</c>
    /// </summary>
    internal class UrlHandlerConfigurationScale : IUrlHandlerConfiguration, IStartupInitializable, IDisposable, IRedisUrlHandlerConfigurationChangedListener
    {
        private readonly IConfiguration _settings;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IConfigDatabaseReader _reader;
        /// <summary>
        /// Null until InitializeAsync runs, which is why Dispose uses a null-conditional call.
        /// </summary>
        private IDisposable _subscription;

        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public UrlHandlerConfigurationScale(IConfiguration settings, IRedisEventsManager redisEventsManager, IConfigDatabaseReader reader)
        {
            _settings = settings;
            _redisEventsManager = redisEventsManager;
            _reader = reader;
        }

        /// <summary> This operation will be called of server startup </summary>
        public Task InitializeAsync()
        {
            _subscription = _redisEventsManager.Subscribe(this);
            return Task.CompletedTask;
        }

        public void OnChange()
        {
            _locker.EnterWriteLock();
            try
            {
                var config = _reader.ReadConfig();
                // Only the URL handler section is copied from the stored config; other sections of
                // the local Configuration stay as they are.
                _settings.Configuration.UrlHandlerServiceParameters = config.UrlHandlerServiceParameters;
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary> Returns current URL handler link parameters </summary>
        public IEnumerable<IUrlHandler> GetUrlHandlers()
        {
            _locker.EnterReadLock();
            try
            {
                return _settings.Configuration.UrlHandlerServiceParameters.UrlHandlers;
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        /// <summary> Update URL handler parameters </summary>
        /// <param name="urlHandlerParameters">URL handler link parameters</param>
        public void SetUrlHandlerParameters(UrlHandlerServiceParameters urlHandlerParameters)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.UrlHandlerServiceParameters = urlHandlerParameters;
                _settings.Save();
                // Notifying after Save means a node that rereads the config database on the event
                // finds the new values already stored.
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
            _subscription?.Dispose();
        }
    }
}
