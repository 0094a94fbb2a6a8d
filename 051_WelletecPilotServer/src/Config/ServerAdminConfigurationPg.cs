using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Cluster variant: the administrators are kept in Configuration.AdministratorsPg, saved to
    /// the config database; a saved change is announced through Redis, and every subscribed node
    /// reloads the list from the config database in OnChange.
    /// </summary>
    class ServerAdminConfigurationPg : IServerAdminConfiguration, IRedisServerAdminChangedListener
    {
        private readonly IConfiguration _settings;
        private readonly IRedisEventsManager _redisEventsManager;
        private readonly IConfigDatabaseReader _reader;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
        private IDisposable _subscription;

        public ServerAdminConfigurationPg(IConfiguration settings, IRedisEventsManager redisEventsManager, IConfigDatabaseReader reader)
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
        /// Rereads the stored configuration but copies only the administrator list.
        /// </summary>
        public void OnChange()
        {
            _locker.EnterWriteLock();
            try
            {
                var config = _reader.ReadConfig();
                _settings.Configuration.AdministratorsPg = config.AdministratorsPg ?? new List<ServerAdministratorPg>();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns a copy of the list, so callers may enumerate it while the list changes.
        /// </summary>
        public IEnumerable<IAdministrator> GetServerAdministrators()
        {
            _locker.EnterReadLock();
            try
            {
                return _settings.Configuration.AdministratorsPg.Cast<IAdministrator>().ToList();
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Logins are compared ignoring case, as the administrator manager does; null when none
        /// matches.
        /// </summary>
        public IAdministrator GetAdministrator(string login)
        {
            _locker.EnterReadLock();
            try
            {
                return _settings.Configuration.AdministratorsPg.FirstOrDefault(a => string.Equals(a.Login, login, StringComparison.InvariantCultureIgnoreCase));
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Only the hash of the password is stored; an empty password (directory accounts) stores
        /// an empty hash, which no password matches.
        /// </summary>
        public void CreateAdministrator(Guid id, string login, string displayName, string sid, string uidDn, string email, string phone, string allowedIp, string password, AdminAccess access)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.AdministratorsPg.Add(new ServerAdministratorPg
                {
                    Id = id,
                    Login = login,
                    DisplayName = displayName,
                    Sid = sid,
                    UidDn = uidDn,
                    Email = email,
                    Phone = phone,
                    AllowedIp = allowedIp,
                    PasswordHash = string.IsNullOrEmpty(password) ? string.Empty : PasswordEx.CreateHash(password),
                    Access = access
                });
                Save();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// A null password keeps the stored hash.
        /// </summary>
        public void UpdateAdministrator(Guid id, string login, string displayName, string sid, string uidDn, string email, string phone, string allowedIp, string password, AdminAccess access)
        {
            _locker.EnterWriteLock();
            try
            {
                var admin = _settings.Configuration.AdministratorsPg.FirstOrDefault(a => a.Id == id);
                if (admin == null)
                    throw new PilotServerException($"Server administrator {id} is not found");
                admin.Login = login;
                admin.DisplayName = displayName;
                admin.Sid = sid;
                admin.UidDn = uidDn;
                admin.Email = email;
                admin.Phone = phone;
                admin.AllowedIp = allowedIp;
                if (password != null)
                    admin.PasswordHash = PasswordEx.CreateHash(password);
                admin.Access = access;
                Save();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        public void DeleteAdministrator(Guid id)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.AdministratorsPg.RemoveAll(a => a.Id == id);
                Save();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Null when no OpenID Connect provider is configured.
        /// </summary>
        public IOidcServer GetOidcServer()
        {
            return _settings.Configuration.OidcServer;
        }

        public HashSet<AdminEventKind> GetIgnoreAdminEvents()
        {
            return _settings.Configuration.IgnoreAdminActionsLogging ?? new HashSet<AdminEventKind>();
        }

        public AuthenticationMode GetAuthenticationMode()
        {
            return _settings.Configuration.AuthenticationMode;
        }

        /// <summary>
        /// The notice goes out after Save, so nodes reloading in OnChange read the new list.
        /// </summary>
        private void Save()
        {
            _settings.Save();
            _redisEventsManager.NotifyServerAdminsChanged();
        }

        public void Dispose()
        {
            _locker.Dispose();
            _subscription?.Dispose();
        }
    }
}
