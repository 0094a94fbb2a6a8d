using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.JsonConverter
{
    /// <summary>
    /// One installed licence whose seats are kept in an ILicenseStorage. Consume methods throw a
    /// LicenseException when they refuse; the flag is false when the session was already held.
    /// </summary>
    internal interface IPilotLicense
    {
        Guid Key { get; }

        bool IsCheated();

        Task<(List<UserSession> sessions, bool status)> ConsumeLicenseAsync(UserSession userSession);

        Task<(List<UserSession> sessions, bool status)> ConsumeReservedLicenseAsync(UserSession userSession, ReservationRule reservationRule);

        Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType);

        Task<int> GetConsumedCountAsync(int licenseType);

        Task<List<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType);

        List<int> GetProductCodes();

        LicenseDataEx CreateLicenseData();

        // The names LicenseHolderLogic calls these members by.
        Guid Id => Key;

        bool IsCorrupted() => IsCheated();

        LicenseDataEx GetLicenseData() => CreateLicenseData();

        Task<(List<UserSession> sessions, bool status)> ConsumeAsync(UserSession userSession) => ConsumeLicenseAsync(userSession);

        Task<(List<UserSession> sessions, bool status)> ConsumeReservedAsync(UserSession userSession, ReservationRule reservationRule)
            => ConsumeReservedLicenseAsync(userSession, reservationRule);

        Task<bool> ReleaseAsync(Guid sessionId, int licenseType) => ReleaseLicenseAsync(sessionId, licenseType);

        Task<int> GetConsumedLicensesCountAsync(int licenseType) => GetConsumedCountAsync(licenseType);

        List<int> GetLicenseCodes() => GetProductCodes();
    }
}
