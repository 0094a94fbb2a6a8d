/*
 * Immutable input to AcquireAsync on ILicenseCatalog and IPilotLicense2: the license type to
 * lease, plus an optional ReservationRule and LeaseOwner, both null by default and stored
 * unchecked.
 */
namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public sealed class LicenseAcquireRequest
    {
        public LicenseAcquireRequest(int licenseType, ReservationRule reservationRule = null, LeaseOwner leaseOwner = null)
        {
            LicenseType = licenseType;
            ReservationRule = reservationRule;
            LeaseOwner = leaseOwner;
        }

        public int LicenseType { get; }

        public ReservationRule ReservationRule { get; }

        public LeaseOwner LeaseOwner { get; }
    }
}
