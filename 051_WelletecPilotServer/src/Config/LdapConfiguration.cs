using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using LdapServer = Welletec.Pilot.Server.Core.LdapServer;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Single-node variant: the directory server settings are kept in Configuration.LdapServer of
    /// the server settings, and every change is saved at once.
    /// </summary>
    class LdapConfiguration : ILdapConfiguration
    {
        private readonly IConfiguration _settings;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public LdapConfiguration(IConfiguration settings)
        {
            _settings = settings;
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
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
                var current = _settings.Configuration.GetLdapServer();
                _settings.Configuration.LdapServer = new LdapServer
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
                return _settings.Configuration.GetLdapServer();
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        public void Dispose()
        {
            _locker.Dispose();
        }
    }

    static class LdapParametersConverter
    {
        /// <summary>
        /// Attribute names as the client sent them. A client that sends no parameters keeps the
        /// defaults; a zero MaxSearchResults (member absent) means the default limit, and a missing
        /// FullName (older clients) falls back to the display-name attribute.
        /// </summary>
        public static Parameters ToParameters(LdapParameters ldapParameters)
        {
            var parameters = new Parameters();
            if (ldapParameters == null)
                return parameters;
            parameters.Login = ldapParameters.Login;
            parameters.DisplayName = ldapParameters.DisplayName;
            parameters.FullName = ldapParameters.FullName ?? ldapParameters.DisplayName;
            parameters.Position = ldapParameters.Position;
            parameters.Mail = ldapParameters.Mail;
            parameters.Phone = ldapParameters.Phone;
            parameters.AccountLock = ldapParameters.AccountLock;
            parameters.Scope = ldapParameters.Scope;
            parameters.Filter = ldapParameters.Filter ?? string.Empty;
            parameters.DistinguishedName = ldapParameters.DistinguishedName;
            parameters.MaxSearchResults = ldapParameters.MaxSearchResults > 0 ? ldapParameters.MaxSearchResults : Parameters.DEFAULT_MAX_SEARCH_RESULTS;
            return parameters;
        }
    }
}
