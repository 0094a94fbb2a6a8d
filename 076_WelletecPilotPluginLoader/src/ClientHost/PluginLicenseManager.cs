/*
 * Exposes licensing to plugins over one remote license source. Consume and LoadLicenseInfo each
 * create a new observable manager, and every one is kept in a shared disposal list. Release goes
 * straight to the remote source. Disposing this object disposes all of the managers it handed out.
 */
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;
using System;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginLicenseManager : ILicenseManager, IDisposable
    {
        private readonly IRemoteLicense _remoteLicense;
        private readonly DisposableObjects _disposable = new DisposableObjects();

        public PluginLicenseManager(IRemoteLicense remoteLicense)
        {
            // A null source is rejected here so that later calls cannot fail on it.
            if (remoteLicense == null) throw new ArgumentNullException(nameof(remoteLicense));

            _remoteLicense = remoteLicense;
        }

        public IObservable<bool> Consume(int productId)
        {
            // Each call creates and tracks a new manager. Calling it twice for the same product
            // yields two separate managers, and both stay alive until Dispose.
            return _disposable.Add(new ObservableLicenseManager(productId, _remoteLicense));
        }

        public void Release(int productId)
        {
            _remoteLicense.Release(productId);
        }

        public IObservable<ILicenseInfo> LoadLicenseInfo(int productId)
        {
            // This is the same manager type as in Consume, but it is exposed here as an observable
            // of license info instead of a flag.
            return _disposable.Add(new ObservableLicenseManager(productId, _remoteLicense));
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
