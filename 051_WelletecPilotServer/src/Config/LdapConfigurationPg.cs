using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Cluster variant: the directory server settings are kept in Configuration.LdapServerPg,
    /// saved to the config database; a saved change is announced through Redis, and every
    /// subscribed node reloads the settings from the config database in OnChange.
    /// </summary>
    class LdapConfigurationPg : ILdapConfiguration, IRedisLdapChangedListener
    {
        private readonly IConfiguration _settings;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IConfigDatabaseReader _reader;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
        private IDisposable _subscription;

        public LdapConfigurationPg(IConfiguration settings, IRedisEventsManager redisEventsManager, IConfigDatabaseReader reader)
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
        /// Rereads the stored configuration but copies only the LDAP part.
        /// </summary>
        public void OnChange()
        {
            _locker.EnterWriteLock();
            try
            {
                var config = _reader.ReadConfig();
                _settings.Configuration.LdapServerPg = config.LdapServerPg;
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// The bind password is stored AES-encrypted (ILdapServer.GetPassword decrypts it); a null
        /// password keeps the stored one, since GetLdapServer never hands the password out.
        /// </summary>
        public void SetLdapServer(string url, bool enableSsl, string sslThumbprint, bool useVlv, string user, string password, LdapParameters ldapParameters)
        {
            _locker.EnterWriteLock();
            try
            {
                var current = _settings.Configuration.GetLdapServerPg();
                _settings.Configuration.LdapServerPg = new LdapServerPg
                {
                    Url = url,
                    EnableSsl = enableSsl,
                    SslThumbprint = sslThumbprint,
                    UseVlv = useVlv,
                    UserId = user,
                    Password = password == null ? current.Password : password.EncryptAes().ConvertToSecureString(),
                    Parameters = LdapParametersConverter.ToParameters(ldapParameters)
                };
                _settings.Save();
                // The notice goes out after Save, so nodes reloading in OnChange read the new
                // values from the config database.
                _redisEventsManager.NotifyLdapChanged();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        public ILdapServer GetLdapServer()
        {
            _locker.EnterReadLock();
            try
            {
                return _settings.Configuration.GetLdapServerPg();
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
