using System;
using System.Net;
using System.Security;
using Welletec.Pilot.Common.Connection;

namespace Welletec.Pilot.Server.Api
{
    /// <summary>
    /// What a client needs to reach one database: the database address the user typed
    /// ("http://host:5545/database"), the login and password, and the proxy to go through.
    /// GetConnectionString gives the server part of the address, DatabaseName the rest.
    /// </summary>
    public class ConnectionCredentials
    {
        private readonly ProxyParams _proxy;

        private ConnectionCredentials(Uri serverUrl, string username, SecureString password, ProxyParams proxy)
        {
            ServerUrl = serverUrl;
            Username = username ?? string.Empty;
            Password = password ?? new SecureString();
            _proxy = proxy;
            DatabaseName = Uri.UnescapeDataString(serverUrl.AbsolutePath.Trim('/'));
            // The user is put into the address, so each login on a database has an address of its
            // own (the local cache keeps its person id under it).
            PersonUrl = new UriBuilder(serverUrl) { UserName = Uri.EscapeDataString(Username) }.Uri;
        }

        /// <summary>
        /// The database address, lowercased, as ConnectionParamsExtensions.Url gives it.
        /// </summary>
        public Uri ServerUrl { get; }

        public Uri PersonUrl { get; }

        public string DatabaseName { get; }

        public string Username { get; }

        public SecureString Password { get; }

        /// <summary>
        /// A domain login ("DOMAIN\user" or "user@domain") signs in through Windows; with an empty
        /// password the current Windows user is used.
        /// </summary>
        public bool UseWindowsAuth => DomainHelper.IsDomainUser(Username);

        /// <summary>
        /// The server address the transport connects to: scheme, host and port.
        /// </summary>
        public string GetConnectionString()
        {
            return ServerUrl.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Null when no proxy is set: the connection then uses the system's default.
        /// </summary>
        public IWebProxy GetConnectionProxy()
        {
            if (_proxy == null || !_proxy.IsRequired || string.IsNullOrEmpty(_proxy.Url))
                return null;

            var address = ConnectionValidator.NormalizeUri(_proxy.Url);
            var builder = new UriBuilder(address);
            if (_proxy.Port != 0)
                builder.Port = _proxy.Port;
            var proxy = new WebProxy(builder.Uri);
            if (_proxy.IsAuthRequired)
                proxy.Credentials = new NetworkCredential(_proxy.UserName, _proxy.Password ?? new SecureString());
            return proxy;
        }

        public static ConnectionCredentials GetConnectionCredentials(ConnectionParams connectionParams)
        {
            if (connectionParams == null)
                throw new ArgumentNullException(nameof(connectionParams));
            return new ConnectionCredentials(connectionParams.Url(), connectionParams.UserName, connectionParams.Password, connectionParams.Proxy);
        }

        public static ConnectionCredentials GetConnectionCredentials(string url, string username, SecureString password)
        {
            return GetConnectionCredentials(new ConnectionParams { Server = url, UserName = username, Password = password });
        }
    }
}
