/*
 * Acts as an IPilotLicense that grants nothing. Counts and lists come back empty or zero, the
 * expiration date is the default DateTime, releases report false, and both consume methods throw a
 * LicenseException. The only state it holds is the Guid passed to the constructor, which it
 * exposes as Key.
 */
namespace Licensing
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using Welletec.Pilot.JsonConverter;
    using Welletec.Pilot.LicenseCoreShared;

    internal class FallbackLicenseService : IPilotLicense
    {
        public System.Guid Key { get; }

        public FallbackLicenseService(Guid sessionId)
        {
            this.Key = sessionId;
        }

        public Task<int> GetConsumedCountAsync(int p)
        {
            return Task.FromResult(0);
        }

        public Task<int> GetReservedCountAsync(int licenseType)
        {
            return Task.FromResult(0);
        }

        public DateTime ExpirationDate => default(DateTime);

        public Task<(List<UserSession> sessions, bool status)> ConsumeReservedLicenseAsync(UserSession userSession,
            ReservationRule reservationRule)
        {
            // These methods are not async, so the exception is raised at the call itself and not
            // stored in a returned faulted task.
            throw new LicenseException(TextResources.GetString19());
        }

        public Task<(List<UserSession> sessions, bool status)> ConsumeLicenseAsync(UserSession licenseParams)
        {
            throw new LicenseException(TextResources.GetString19());
        }

        public Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType) => Task.FromResult(false);

        /// <summary>
        /// Reports the license as cheated whatever its state.
        /// </summary>
        public bool IsCheated() => true;

        public List<int> GetProductCodes()
        {
            return new List<int>();
        }

        public Task<List<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType)
        {
            return Task.FromResult(new List<ConsumedLicense>());
        }

        /// <summary>
        /// The LicenseDataEx is built from null plus two true flags, and no license content is
        /// supplied.
        /// </summary>
        public LicenseDataEx CreateLicenseData() => new LicenseDataEx(null, true, true);
    }
}
