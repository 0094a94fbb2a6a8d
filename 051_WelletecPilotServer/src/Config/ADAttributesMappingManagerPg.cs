using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Cluster variant: the AD attribute mapping is kept in Configuration.ADAttributesMappingPg,
    /// saved to the config database; a saved change is announced through Redis, and every
    /// subscribed node reloads the mapping from the config database in OnChange.
    /// </summary>
    class ADAttributesMappingManagerPg : IADAttributesMappingManager, IRedisAdChangedListener, IDisposable
    {
        private readonly IConfiguration _settings;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IConfigDatabaseReader _reader;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
        private IDisposable _subscription;

        public ADAttributesMappingManagerPg(IConfiguration settings, IRedisEventsManager redisEventsManager, IConfigDatabaseReader reader)
        {
            _settings = settings;
            _redisEventsManager = redisEventsManager;
            _reader = reader;
        }

        public Task InitializeAsync()
        {
            // Until this runs, the node receives no change notices.
            _subscription = _redisEventsManager.Subscribe(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rereads the stored configuration but copies only the AD mapping.
        /// </summary>
        public void OnChange()
        {
            _locker.EnterWriteLock();
            try
            {
                var config = _reader.ReadConfig();
                _settings.Configuration.ADAttributesMappingPg = config.ADAttributesMappingPg;
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// The values are copied, so later edits of the caller's object do not reach the settings.
        /// </summary>
        public void SetADAttributesMapping(IADAttributesMapping iadAttributesMapping)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.ADAttributesMappingPg = new ADAttributesMappingPg
                {
                    AccountName = iadAttributesMapping.AccountName,
                    DisplayName = iadAttributesMapping.DisplayName,
                    FullName = iadAttributesMapping.FullName,
                    DistinguishedName = iadAttributesMapping.DistinguishedName,
                    Mail = iadAttributesMapping.Mail,
                    Phone = iadAttributesMapping.Phone,
                    AccountControl = iadAttributesMapping.AccountControl
                };
                _settings.Save();
                // The notice goes out after Save, so nodes reloading in OnChange read the new
                // values from the config database.
                _redisEventsManager.NotifyAdChanged();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        public IADAttributesMapping GetADAttributesMapping()
        {
            _locker.EnterReadLock();
            try
            {
                return _settings.Configuration.GetADAttributesMappingPg();
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        public void Dispose()
        {
            _locker.Dispose();
            _subscription?.Dispose();
        }
    }
}
