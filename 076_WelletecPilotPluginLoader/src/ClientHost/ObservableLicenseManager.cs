/*
 * Wraps the remote license service as one-shot observables for a single product id. Subscribing
 * with a bool observer asks the service to consume a license and reports the result. Subscribing
 * with an ILicenseInfo observer asks it to load license details instead. In both cases a private
 * Unsubscriber is handed to the service as the listener, and it fills only the observer field that
 * matches the constructor used.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    internal class ObservableLicenseManager : NotifyingDisposable, IObservable<bool>, IObservable<ILicenseInfo>
    {
        private readonly int _productId;
        private readonly IRemoteLicense _remoteLicense;
        private readonly DisposableObjects _disposable = new DisposableObjects();

        public ObservableLicenseManager(int productId, IRemoteLicense remoteLicense)
        {
            _productId = productId;
            _remoteLicense = remoteLicense;
        }

        public IDisposable Subscribe(IObserver<bool> observer)
        {
            return _disposable.Add(new Unsubscriber(_productId, observer, _remoteLicense));
        }

        public IDisposable Subscribe(IObserver<ILicenseInfo> observer)
        {
            return _disposable.Add(new Unsubscriber(_productId, observer, _remoteLicense));
        }

        public override void Dispose()
        {
            base.Dispose();
            _disposable.Dispose();
        }

        [Serializable]
        private class Unsubscriber : NotifyingDisposable, IRemoteLicenseListener
        {
            private readonly IObserver<bool> _observer;
            private readonly IObserver<ILicenseInfo> _licenseInfoObserver;

            /// <summary>
            /// This constructor serves the bool stream; OnSuccess and OnError report back through
            /// _observer.
            /// </summary>
            public Unsubscriber(int productId, IObserver<bool> observer, IRemoteLicense remoteLicense)
            {
                _observer = observer;
                remoteLicense.Consume(productId, this);
            }

            public Unsubscriber(int productId, IObserver<ILicenseInfo> observer, IRemoteLicense remoteLicense)
            {
                _licenseInfoObserver = observer;
                remoteLicense.LoadLicenseInfo(productId, this);
            }

            public void OnSuccess(bool result)
            {
                _observer.OnNext(result);
                _observer.OnCompleted();
            }

            /// <summary>
            /// A missing license and a free license are both reported as an error, and OnCompleted
            /// follows in either case.
            /// </summary>
            public void OnLicenseInfoReceived(LicenseExternalData license, int productId)
            {
                if (license != null && !license.IsFreeLicense)
                {
                    var licenseInfo = DataObjects.CreateLicenseInfo(license, productId);
                    _licenseInfoObserver.OnNext(licenseInfo);
                }
                else
                {
                    _licenseInfoObserver.OnError(new Exception("License cannot be found"));
                }

                _licenseInfoObserver.OnCompleted();
            }

            public void OnError(Exception error)
            {
                // Only the message is carried over into a new Exception, so the original exception
                // type and stack trace do not reach the observer.
                _observer.OnError(new Exception(error.Message));
                _observer.OnCompleted();
            }
        }
    }
}
