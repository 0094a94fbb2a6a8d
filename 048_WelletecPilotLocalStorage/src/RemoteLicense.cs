/*
 * Adapts the license calls of IRemoteStorage to IRemoteLicense: Consume, Release and
 * LoadLicenseInfo each forward the product id, and any listener, to the matching storage method,
 * adding no checks or state.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage
{
    internal class RemoteLicense : IRemoteLicense
    {
        private readonly IRemoteStorage _remote;

        public RemoteLicense(IRemoteStorage remote)
        {
            _remote = remote;
        }

        #region Implementation of IRemoteLicense
        public void Consume(int productId, IRemoteLicenseListener listener) => _remote.ConsumeLicense(productId, listener);
        public void Release(int productId) => _remote.ReleaseLicense(productId);
        public void LoadLicenseInfo(int productId, IRemoteLicenseListener listener) => _remote.LoadLicenseInformation(productId, listener);
        #endregion
    }
}
