using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.JsonConverter.PublicNamespace
{
    /// <summary>
    /// The server's view of its installed licences. ConsumeAsync returns the sessions that share
    /// the seat and the data of the licence that took a new session, or null when none was added.
    /// </summary>
    public interface ILicenseHolder
    {
        Task<(List<UserSession> consumedSessions, LicenseDataEx licenseData)> ConsumeAsync(UserSession session, List<ReservationRule> reservationRules = null);

        Task<bool> ReleaseAsync(Guid sessionId, int licenseType);

        Task<int> GetCurrentWorkplacesCountAsync(int licenseType);

        Task<IReadOnlyList<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId);

        Task<int> GetConsumedCountAsync(int licenseType, Guid licenseId);

        Task<List<int>> GetLicenseCodesAsync();

        Task<List<int>> GetLicenseCodesAsync(Guid licenseId);

        Task<List<LicenseDataEx>> GetLicenseDataExAsync();

        Task<List<byte[]>> GetLicenseDataAsync();

        /// <summary>
        /// Throws CheatedLicenseException when any installed licence is corrupted.
        /// </summary>
        Task CheckClientUpdatePermissionAsync();

        Task AddLicenseAsync(Stream licenseStream, string fileName);

        Task RemoveLicensesAsync();

        Task RemoveLicenseAsync(Guid id);
    }
}
