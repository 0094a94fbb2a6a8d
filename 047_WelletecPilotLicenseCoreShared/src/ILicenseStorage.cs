/*
 * Declares asynchronous storage operations for consuming, releasing and counting licence sessions,
 * addressed either by licence type and licence id or by a reservation rule.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.LicenseCoreShared
{
    public interface ILicenseStorage
    {
        /// <summary>
        /// Here consumingRule is optional and defaults to null, while ConsumeReservedLicenseAsync
        /// takes it without a default.
        /// </summary>
        Task<(List<UserSession>, bool)> ConsumeLicenseAsync(Guid licenseId, UserSession session, Action consumingRule = null);
        Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType, Guid licenseId);
        Task<List<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType, Guid licenseId);
        Task<int> GetConsumedLicensesCountAsync(int licenseType, Guid licenseId);
        Task<(List<UserSession>, bool)> ConsumeReservedLicenseAsync(UserSession session, ReservationRule reservationRule, Action consumingRule);
        Task<List<ConsumedLicense>> GetReservedConsumedLicensesAsync(ReservationRule reservationId);
        Task<int> GetReservedConsumedLicensesCountAsync(ReservationRule reservation);
    }
}
