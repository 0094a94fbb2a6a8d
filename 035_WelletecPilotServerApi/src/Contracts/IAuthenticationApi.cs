using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Signs a session in (Windows negotiation, login and password, or as server administrator),
    /// takes and releases licences for it and reads licence information. The ignoredUseAnyValue
    /// arguments are kept for older clients and have no effect.
    /// </summary>
    public interface IAuthenticationApi
    {
        /// <summary>
        /// One step of a Windows (Kerberos) negotiation; repeat with the next client token while
        /// the result says ContinueNeeded.
        /// </summary>
        DAcceptTokenResult AcceptToken(byte[] clientToken);

        void Login(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue, int licenseType);

        void LoginServerAdministrator(string login, string protectedPassword, bool ignoredUseAnyValue);

        byte[] GetLicenseInformation();

        LicenseExternalData GetConsumedLicenseInformation();

        void ConsumeLicense(int licenseType);

        void ReleaseLicense(int licenseType);

        DDatabaseInfo GetDatabaseInfo(string databaseName, string login, string protectedPassword, bool ignoredUseAnyValue);
    }
}
