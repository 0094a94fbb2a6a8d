/*
 * Offers plugins an ILicenseManager export. Consume and Release calls are forwarded by license
 * type number to the host's IPluginLicenseManager, with no validation and no pairing of calls
 * here.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(ILicenseManager))]
    public class LicenseManager : MarshalByRefObject, ILicenseManager
    {
        private readonly IPluginLicenseManager _licenseManager;

        public LicenseManager(IPluginLicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public void Consume(int licenseType)
        {
            _licenseManager.Consume(licenseType);
        }

        public void Release(int licenseType)
        {
            _licenseManager.Release(licenseType);
        }

        /// <summary>
        /// A null lease keeps the exported proxy alive for as long as it is referenced.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
