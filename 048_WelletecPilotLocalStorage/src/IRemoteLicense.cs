/*
 * Consumes, releases and queries licenses by integer product id. Consume and info results come
 * through the listener passed in, and Release takes no listener.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteLicense
    {
        void Consume(int productId, IRemoteLicenseListener listener);
        void Release(int productId);
        void LoadLicenseInfo(int productId, IRemoteLicenseListener listener);
    }
}
