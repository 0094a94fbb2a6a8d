/*
 * Presents a license manager to other domains by reference. Observable results are wrapped in
 * CrossDomainObservable before they are returned, while Release forwards directly.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(ILicenseManager))]
    public class LicenseManager : MarshalByRefObject, ILicenseManager, IDisposable
    {
        private readonly ILicenseManager _licenseManager;

        public LicenseManager(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        /// <summary>
        /// Consume and LoadLicenseInfo each build a new wrapper on every call, so two calls never
        /// share one instance.
        /// </summary>
        public IObservable<bool> Consume(int productId)
        {
            return new CrossDomainObservable<bool>(_licenseManager.Consume(productId));
        }

        public void Release(int productId)
        {
            _licenseManager.Release(productId);
        }

        public IObservable<ILicenseInfo> LoadLicenseInfo(int productId)
        {
            return new CrossDomainObservable<ILicenseInfo>(_licenseManager.LoadLicenseInfo(productId));
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Empty: the wrapped manager is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
