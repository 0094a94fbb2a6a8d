/*
 * Consumes session licenses for types 100 to 103 through the storage held in jn, which the
 * constructor sets before any consume call can run. Types 90 and 91 are rejected outright, type
 * 103 is capped at two consumed sessions, and overdraft is never allowed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;

namespace Licensing2
{
    internal class ReservationLicenseManager : Licensing.ConsumedLicenseSource
    {
        private const int StorageCapacity = 5;
        private const int MaxReservedSessions = 2;

        /// <summary>
        /// The reference time is always DateTime.MinValue, and the setter below discards whatever
        /// it is given.
        /// </summary>
        [SpecialName]
        public override DateTime GetReferenceTime() => DateTime.MinValue;

        [SpecialName]
        protected override void SetReferenceTime(DateTime d)
        {
        }

        public override bool AllowsOverdraft() => false;

        /// <summary>
        /// The rule argument is ignored, so results follow the single-argument overload.
        /// </summary>
        public override Task<(List<UserSession>, bool)> ConsumeSessionAsync(UserSession d, ReservationRule f) => ConsumeSessionAsync(d);

        public override async Task<(List<UserSession>, bool)> ConsumeSessionAsync(UserSession d)
        {
            this.D();
            if (d.LicenseType == 90 || d.LicenseType == 91)
                throw new OverflowLicenseCountException(d.LicenseType, 0, typeof(ReservationLicenseManager));
            // The type-103 count is read once, before the consume call, and the callback compares
            // against this snapshot.
            int licensesCount = await jn.GetConsumedLicensesCountAsync(103, A());
            return await jn.ConsumeLicenseAsync(A(), d, () =>
            {
                if (d.LicenseType != 103)
                    return;
                // With two type-103 sessions already counted, a third throws with limit 2; other
                // types skip the check.
                if (licensesCount >= 2)
                    throw new OverflowLicenseCountException(103, 2, typeof(ReservationLicenseManager));
            });
        }

        public override List<int> GetLicenseTypes()
        {
            var list = new List<int>();
            list.Add(102);
            list.Add(101);
            list.Add(100);
            list.Add(103);
            return list;
        }

        public ReservationLicenseManager(LicenseData d, bool f = false, ILicenseStorage h = null)
            : base(d, f, h)
        {
            var manager = this;
            ILicenseStorage licenseStorage;
            // Without injected storage, a LicenseStorage of capacity 5 is created.
            if (h == null)
                licenseStorage = new LicenseStorage(5, typeof(ReservationLicenseManager));
            else
                licenseStorage = h;
            manager.jn = licenseStorage;
        }
    }
}
