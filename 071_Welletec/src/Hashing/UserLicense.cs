/*
 * Consumes a seat of a user license for a session after a fixed series of checks, and leaves the
 * counting itself to the licenseConsumer inherited from LicenseBase.
 */
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;
using Strings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Hashing
{
    internal class UserLicense : LicenseBase
    {
        internal UserLicense(LicenseData data, License license, bool isServer, ILicenseStorage storage = null) : 
            base(data, isServer, storage) =>
            Initialize(license, storage);

        /// <summary>
        /// Checks run in order: type 0 is rejected, then an expired license, then a type this
        /// license does not cover, which reports an overflow with count 0. If the consumer's
        /// returned list lacks this session, no seat was free, so it is also an overflow.
        /// </summary>
        public override async Task<(List<UserSession> consumedSessions, bool overflow)> ConsumeLicense(UserSession session)
        {
            if (session.LicenseType == 0) throw new LicenseException(StringPool.GetString25());
            if (IsExpired()) throw new OutOfDateLicenseException(GetExpirationDate());
            if (!GetLicenseTypes().Contains(session.LicenseType)) throw new OverflowLicenseCountException(session.LicenseType, 0, typeof(UserLicense));
            var result = await licenseConsumer.ConsumeLicenseAsync(GetLicenseId(), session, () => { });
            if (!result.Item1.Contains(session)) throw new OverflowLicenseCountException();
            return result;
        }

        /// <summary>
        /// The reservation rule is ignored; user licenses consume exactly as without one.
        /// </summary>
        public override Task<(List<UserSession> consumedSessions, bool overflow)> ConsumeLicense(UserSession session, ReservationRule reservationRule) =>
            ConsumeLicense(session);

        /// <summary>
        /// Compared with local time; a license whose expiration equals now is not yet expired.
        /// </summary>
        public override bool IsExpired() => GetExpirationDate().CompareTo(DateTime.Now) < 0;
    }
}
