/*
 * Receives the outcomes of remote license calls: a boolean success result, license data tagged
 * with its product id, or an error.
 */
using Welletec.Pilot.DataClasses;
using System;

namespace Welletec.Pilot.LocalStorage
{
    public interface IRemoteLicenseListener
    {
        void OnSuccess(bool result);
        void OnLicenseInfoReceived(LicenseExternalData license, int productId);
        void OnError(Exception error);
    }
}
