using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Common.Connection
{
    public static class DomainHelper
    {
        /// <summary>
        /// True for a login written as "DOMAIN\user" or "user@domain", with text on both sides of
        /// the separator.
        /// </summary>
        public static bool IsDomainUser(this string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
                return false;

            var name = userName.Trim();
            var slash = name.IndexOf('\\');
            if (slash > 0 && slash < name.Length - 1)
                return true;

            var at = name.IndexOf('@');
            return at > 0 && at < name.Length - 1;
        }

        /// <summary>
        /// True when this Windows machine belongs to a domain. Always false on other systems.
        /// </summary>
        public static bool IsInDomain()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return false;

            try
            {
                var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                return !string.IsNullOrEmpty(domain);
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}
