/*
 * Adds an expiry gate in front of the reservation-aware licensing. Both consume paths first check
 * whether the date from GetValidTo has passed. If it has, they throw OutOfDateLicenseException
 * carrying that date. Otherwise they delegate unchanged to the base implementation, and the
 * release and counting behaviour is inherited as is.
 */
namespace Licensing2
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Welletec.Pilot.JsonConverter;
    using Welletec.Pilot.LicenseCoreShared;

    class ExpiringLicense : ReservationLicense
    {
        /// <summary>
        /// The upgrade agreement date goes in as the base expirationDate parameter, which the base
        /// constructor stores in validFrom.
        /// </summary>
        internal ExpiringLicense(LicenseData licenseData,
                                 License classicalLicense,
                                 DateTime upgradeAgreementDate,
                                 bool isLocal,
                                 IReservedProvider reservedProvider,
                                 ILicenseStorage storage)
            : base(licenseData, classicalLicense, upgradeAgreementDate, isLocal, reservedProvider, storage)
        {
        }

        public override async Task<(List<UserSession> sessions, bool status)> ConsumeReservedLicenseAsync(UserSession userSession, ReservationRule reservationRule)
        {
            if (IsExpired())
                throw new OutOfDateLicenseException(GetValidTo());
            return await base.ConsumeReservedLicenseAsync(userSession, reservationRule);
        }

        public override async Task<(List<UserSession> sessions, bool status)> ConsumeLicenseAsync(UserSession licenseParams)
        {
            if (IsExpired())
                throw new OutOfDateLicenseException(GetValidTo());
            return await base.ConsumeLicenseAsync(licenseParams);
        }

        /// <summary>
        /// Compares against local time, and only a negative CompareTo result means expired. A
        /// ValidTo exactly equal to DateTime.Now still counts as valid.
        /// </summary>
        public override bool IsExpired() => GetValidTo().CompareTo(DateTime.Now) < 0;
    }
}
