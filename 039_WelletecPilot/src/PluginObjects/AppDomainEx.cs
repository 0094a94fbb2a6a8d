/*
 * Derives a plugin name from an application domain's friendly name by deleting every
 * "ExtensionDomain_" occurrence; for example, "ExtensionDomain_Reports" becomes "Reports".
 */
using System;

namespace Welletec.Pilot.PluginObjects
{
    public static class AppDomainEx
    {
        private const string EXTENSION_DOMAIN_PREFIX = "ExtensionDomain_";

        public static string GetPluginName(this AppDomain domain)
        {
            return domain.FriendlyName.Replace(EXTENSION_DOMAIN_PREFIX, string.Empty);
        }
    }
}
