/*
 * Keeps the server administrators as a list inside the shared settings object, guarded by a
 * reader/writer lock. Lookups take the read lock and return either a snapshot of the list or a
 * single entry. Create, update and delete take the write lock, change the list in place and write
 * the whole settings before releasing the lock, so readers never see a half-saved change.
 * InitializeAsync does nothing, and Dispose releases the lock. The OpenID Connect, ignored-event
 * and authentication-mode getters read the settings without taking the lock.
 */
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

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Single-node variant: the administrators are kept in Configuration.Administrators of the
    /// server settings, and every change is saved at once.
    /// </summary>
    class ServerAdminConfiguration : IServerAdminConfiguration
    {
        /// <summary>
        /// Shared settings object; its Administrators list is the one every method reads and
        /// changes in place.
        /// </summary>
        private readonly IConfiguration _settings;
        /// <summary>
        /// Guards only the Administrators list; the getters further down read other settings
        /// without it.
        /// </summary>
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public ServerAdminConfiguration(IConfiguration settings)
        {
            _settings = settings;
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a copy of the list, so callers may enumerate it while the list changes.
        /// </summary>
        public IEnumerable<IAdministrator> GetServerAdministrators()
        {
            _locker.EnterReadLock();
            try
            {
                // The copy is built while the read lock is held, so it is complete when the lock
                // is released; its items are the same administrator objects that
                // UpdateAdministrator changes in place.
                return _settings.Configuration.Administrators.Cast<IAdministrator>().ToList();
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
                // When two logins differ only in case, such as "Admin" and "admin", the one
                // earlier in the list is returned.
                return _settings.Configuration.Administrators.FirstOrDefault(a => string.Equals(a.Login, login, StringComparison.InvariantCultureIgnoreCase));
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
                // New entries are appended, so they come after older ones in login lookups.
                _settings.Configuration.Administrators.Add(new ServerAdministrator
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
                // Saving while the write lock is held makes readers wait until the settings are
                // written.
                _settings.Save();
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
                // The match is by Id alone; the login may be changed freely here.
                var admin = _settings.Configuration.Administrators.FirstOrDefault(a => a.Id == id);
                // An unknown id throws before any field is touched, and nothing is saved.
                if (admin == null)
                    throw new PilotServerException($"Server administrator {id} is not found");
                admin.Login = login;
                admin.DisplayName = displayName;
                admin.Sid = sid;
                admin.UidDn = uidDn;
                admin.Email = email;
                admin.Phone = phone;
                admin.AllowedIp = allowedIp;
                // Unlike CreateAdministrator, an empty string here is hashed rather than stored as
                // an empty hash.
                if (password != null)
                    admin.PasswordHash = PasswordEx.CreateHash(password);
                admin.Access = access;
                _settings.Save();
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
                // Removes every entry with this id; an unknown id removes nothing but the settings
                // are still saved.
                _settings.Configuration.Administrators.RemoveAll(a => a.Id == id);
                _settings.Save();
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
            // Read without the lock.
            return _settings.Configuration.OidcServer;
        }

        public HashSet<AdminEventKind> GetIgnoreAdminEvents()
        {
            // When the setting is null, each call returns a new empty set, so anything added to it
            // is not kept.
            return _settings.Configuration.IgnoreAdminActionsLogging ?? new HashSet<AdminEventKind>();
        }

        public AuthenticationMode GetAuthenticationMode()
        {
            return _settings.Configuration.AuthenticationMode;
        }

        public void Dispose()
        {
            // Any locked method called after this throws ObjectDisposedException.
            _locker.Dispose();
        }
    }
}
