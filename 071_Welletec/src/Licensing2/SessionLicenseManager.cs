/*
 * Consumes session licenses for types 100 to 103 through the storage held in jn, built with
 * capacity 2 unless one is injected. Types above 500 are neither consumed nor reported as
 * licensed, types 90 and 91 throw an overflow exception, and no per-type cap is added on
 * consumption.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;

namespace Licensing2
{
    internal class SessionLicenseManager : Licensing.ConsumedLicenseSource
    {
        private const int StorageCapacity = 2;

        [SpecialName]
        public override DateTime GetReferenceTime() => DateTime.MinValue;

        [SpecialName]
        protected override void SetReferenceTime(DateTime d)
        {
        }

        public override async Task<(List<UserSession>, bool)> ConsumeSessionAsync(UserSession d)
        {
            this.D();
            // Checked before the 90/91 rule, so type 501 returns an empty list and false without
            // touching storage.
            if (d.LicenseType > 500)
                return (new List<UserSession>(), false);
            if (d.LicenseType == 90 || d.LicenseType == 91)
                throw new OverflowLicenseCountException(d.LicenseType, 0, typeof(SessionLicenseManager));
            // The callback is empty, so no type-specific limit is applied here.
            return await this.jn.ConsumeLicenseAsync(A(), d, () => { });
        }

        public override Task<(List<UserSession>, bool)> ConsumeSessionAsync(
            UserSession d,
            ReservationRule f)
        {
            // The rule argument is ignored, so results follow the single-argument overload.
            return ConsumeSessionAsync(d);
        }

        public override async Task<bool> CheckLicenseAsync(Guid d, int f)
        {
            // Mirrors the consume rule: type 501 yields false without calling the base check,
            // while 500 still reaches it.
            if (f > 500)
                return false;
            return await base.CheckLicenseAsync(d, f);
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

        public override bool AllowsOverdraft() => false;

        public SessionLicenseManager(LicenseData d, bool f = false, ILicenseStorage h = null)
            : base(d, f, h)
        {
            var manager = this;
            ILicenseStorage licenseStorage;
            if (h == null)
                licenseStorage = new LicenseStorage(2, typeof(SessionLicenseManager));
            else
                licenseStorage = h;
            manager.jn = licenseStorage;
        }
    }
}
