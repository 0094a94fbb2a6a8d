/*
 * Turns a parsed license into a consumable license source that only admits the license codes of
 * its products. The derived constructor calls InitializeLicense, which copies the expiry, the set
 * of active codes and the storage. Session consumption checks the session's type, the expiry and
 * that code before asking the storage to record the session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;
using Licensing;

namespace Licensing2
{
    [SuppressMessage("ReSharper", "MergeCastWithTypeCheck")]
    [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull")]

    internal abstract class LicenseBase : ConsumedLicenseSource
    {
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        protected HashSet<int> activeUsers;

        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
        protected DateTime validFrom;

        internal const int NoResult = -1;

        protected LicenseBase(LicenseData licenseData, bool isNetworkLicense, ILicenseStorage storage)
            : base(licenseData, isNetworkLicense, storage)
        {
        }

        public override DateTime ValidTo { get; protected set; }

        public override async Task<int> CheckUserAsync(int type)
        {
            // Codes outside the product set get NoResult without asking the base class; with
            // product codes 3 and 5, type 4 gives -1.
            return activeUsers.Contains(type) ? await base.CheckUserAsync(type) : NoResult;
        }

        public override List<int> GetActiveUserList()
        {
            return activeUsers.ToList();
        }

        protected void InitializeLicense(License license, ILicenseStorage storage)
        {
            ValidTo = license.ValidTo;

            // Once EndProductValid is set it stays set; otherwise a non-temporary license sets it
            // when validFrom is later than ValidTo.
            if (!EndProductValid && !license.IsTemporary)
                EndProductValid = validFrom.CompareTo(ValidTo) > 0;

            activeUsers = new HashSet<int>(license.Products.Select(p => p.LicenseCode));

            // Without an injected storage, a new LicenseStorage is used.
            Storage = storage ?? new LicenseStorage();
        }
    }

    internal class LicenseWithSessions : LicenseBase
    {
        internal LicenseWithSessions(LicenseData licenseData, License license, bool isNetworkLicense, ILicenseStorage storage = null)
            : base(licenseData, isNetworkLicense, storage)
        {
            InitializeLicense(license, storage);
        }

        public override async Task<(List<UserSession>, bool)> ConsumeSessionAsync(UserSession session)
        {
            if (session.LicenseType == 0)
                throw new LicenseException(TextResources.GetString39());

            if (IsExpired())
                throw new OutOfDateLicenseException(ValidTo);

            if (!GetActiveUserList().Contains(session.LicenseType))
                throw new OverflowLicenseCountException(session.LicenseType, 0, typeof(LicenseWithSessions));

            var currentCount = await Storage.ConsumeLicenseAsync(GetMyClientId(),
                session, () => { });

            // If the new session is missing from the list the storage returns, it was not
            // consumed, and this is reported as an overflow.
            if (!currentCount.Item1.Contains(session))
                throw new OverflowLicenseCountException();

            return currentCount;
        }

        public override Task<(List<UserSession>, bool)> ConsumeSessionWithRuleAsync(UserSession session,
            ReservationRule criteria)
        {
            // The reservation rule is ignored, so consumption follows the plain path.
            return ConsumeSessionAsync(session);
        }

        public override bool IsExpired()
        {
            // ValidTo is compared with local time, so any ValidTo earlier than now counts as
            // expired.
            return ValidTo.CompareTo(DateTime.Now) < 0;
        }
    }
}
