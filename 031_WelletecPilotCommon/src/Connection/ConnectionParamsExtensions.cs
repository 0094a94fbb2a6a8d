/*
 * Reads ConnectionParams through a normalized, lower-cased Uri to get the host and database name,
 * and decides whether the credentials and proxy settings are complete enough to connect.
 */
using System;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.Common.Connection
{
    public static class ConnectionParamsExtensions
    {
        public static Uri Url(this ConnectionParams connectParams)
        {
            var url = ConnectionValidator.NormalizeUri(connectParams.Server);
            // Lower-casing the whole string makes host and path comparisons case-insensitive, and
            // it also makes Db return a lower-case name.
            return new Uri(url.ToLower(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static bool IsValid(this ConnectionParams connectParams)
        {
            if (connectParams == null)
                return false;

            // An empty password is accepted only for a domain user or when OIDC is on.
            if (connectParams.Password.IsNullOrEmpty() && !DomainHelper.IsDomainUser(connectParams.UserName) &&
                !connectParams.UseOidc)
                return false;

            var hasServerAndUserName = !string.IsNullOrEmpty(connectParams.Server) &&
                                       !string.IsNullOrEmpty(connectParams.UserName);

            var hasProxyServerUrl = !string.IsNullOrEmpty(connectParams.Proxy.Url) && connectParams.Proxy.Port != 0;
            // With no proxy, only a server and user name are needed. A proxy without auth also
            // needs a URL and a non-zero port. A proxy with auth needs a proxy user name, and in
            // that branch the proxy URL and port are not checked.
            if (!connectParams.Proxy.IsRequired)
                return hasServerAndUserName;

            if (connectParams.Proxy.IsRequired && !connectParams.Proxy.IsAuthRequired)
                return hasServerAndUserName && hasProxyServerUrl;

            return hasServerAndUserName && !string.IsNullOrEmpty(connectParams.Proxy.UserName);
        }

        public static string ServerName(this ConnectionParams connectParams)
        {
            if (string.IsNullOrEmpty(connectParams.Server))
                return string.Empty;

            return connectParams.Url().Host.ToLower(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string Db(this ConnectionParams connectParams)
        {
            if (string.IsNullOrEmpty(connectParams.Server))
                return string.Empty;

            return Uri.UnescapeDataString(connectParams.Url().AbsolutePath.TrimStart('/'));
        }
    }
}
