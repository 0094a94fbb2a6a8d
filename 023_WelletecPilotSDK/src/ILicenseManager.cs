/*
 * Consume and LoadLicenseInfo return IObservable results for a product id, and Release takes the
 * same id.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface ILicenseManager
    {
        IObservable<bool> Consume(int productId);
        void Release(int productId);
        IObservable<ILicenseInfo> LoadLicenseInfo(int productId);
    }
}
