/*
 * Wraps the base class's two A overloads so each first throws OutOfDateLicenseException when c()
 * finds the value from a() earlier than the current local time, and otherwise returns the base
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;



namespace Licensing
{
    internal class ReservationLicense : Hashing.LicenseCheckBase
    {
        internal ReservationLicense(LicenseData License, License License2, DateTime ReleaseDate, bool Flag, IReservedProvider ReservedData, ILicenseStorage Storage) : base(License, License2, ReleaseDate, Flag, ReservedData, Storage)
        {
        }


        public override async Task<(List<UserSession>, bool)> A(UserSession session, ReservationRule rule)
        {
            // Checked before awaiting base, so an out-of-date license never reaches the base
            // logic.
            if (this.c())
                throw new OutOfDateLicenseException(a());
            return await base.A(session, rule);
        }

        public override async Task<(List<UserSession>, bool)> A(UserSession session)
        {
            if (c())
                throw new OutOfDateLicenseException(this.a());
            return await base.A(session);
        }

        public override bool c()
        {
            // CompareTo is below zero only when a() is strictly earlier than DateTime.Now, so a
            // value equal to now still passes; comparison uses local time.
            return this.a().CompareTo(DateTime.Now) < 0;
        }
    }
}
