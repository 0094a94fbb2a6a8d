using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.LicenseCoreShared;

namespace Licensing
{
    /// <summary>
    /// Root of the licences whose seats are kept in an ILicenseStorage under the licence Id.
    /// The subclasses call the same member by more than one name (ValidTo and GetReferenceTime,
    /// IsExpired and AllowsOverdraft, ConsumeLicenseAsync and ConsumeSessionAsync, ...). Each group
    /// shares one state: its outer member forwards to the next, so a subclass may override any name
    /// of the group. A consume path that no subclass implements refuses.
    /// </summary>
    internal abstract class ConsumedLicenseSource : IPilotLicense
    {
        private readonly LicenseData _licenseData;
        private DateTime _validTo;

        /// <summary>
        /// Seat storage. Subclasses put their own storage here when the constructor got none.
        /// </summary>
        protected ILicenseStorage jn;

        protected ConsumedLicenseSource(LicenseData licenseData, bool isCorrupted, ILicenseStorage storage)
        {
            _licenseData = licenseData ?? throw new ArgumentNullException(nameof(licenseData));
            EndProductValid = isCorrupted;
            jn = storage;
        }

        public Guid Key => _licenseData.Id;

        protected Guid GetMyClientId() => Key;

        protected Guid A() => Key;

        protected ILicenseStorage Storage
        {
            get => jn;
            set => jn = value;
        }

        protected ILicenseStorage AsyncDataProvider => jn;

        /// <summary>
        /// The corruption flag: set from the constructor, raised by subclasses when the licence
        /// date check fails.
        /// </summary>
        protected bool EndProductValid { get; set; }

        public bool IsCheated() => EndProductValid;

        /// <summary>
        /// Refuses when the licence is corrupted.
        /// </summary>
        protected void D()
        {
            if (IsCheated())
                throw new LicenseException(TextResources.GetString19());
        }

        public virtual DateTime ValidTo
        {
            get => GetReferenceTime();
            protected set => SetReferenceTime(value);
        }

        public virtual DateTime GetReferenceTime() => _validTo;

        protected virtual void SetReferenceTime(DateTime value)
        {
            _validTo = value;
        }

        public DateTime GetValidTo() => ValidTo;

        public virtual bool IsExpired() => AllowsOverdraft();

        /// <summary>
        /// The expiry check under the name the free licences override: expired when the validity
        /// date is strictly earlier than local now.
        /// </summary>
        public virtual bool AllowsOverdraft() => GetValidTo().CompareTo(DateTime.Now) < 0;

        public virtual Task<(List<UserSession> sessions, bool status)> ConsumeLicenseAsync(UserSession userSession)
            => ConsumeSessionAsync(userSession);

        public virtual Task<(List<UserSession> sessions, bool status)> ConsumeReservedLicenseAsync(UserSession userSession, ReservationRule reservationRule)
            => ConsumeSessionWithRuleAsync(userSession, reservationRule);

        public virtual Task<(List<UserSession>, bool)> ConsumeSessionWithRuleAsync(UserSession session, ReservationRule reservationRule)
            => ConsumeSessionAsync(session, reservationRule);

        public virtual Task<(List<UserSession>, bool)> ConsumeSessionAsync(UserSession session, ReservationRule reservationRule)
            => throw new LicenseException(TextResources.GetString19());

        public virtual Task<(List<UserSession>, bool)> ConsumeSessionAsync(UserSession session)
            => throw new LicenseException(TextResources.GetString19());

        public virtual Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType)
            => CheckLicenseAsync(sessionId, licenseType);

        public virtual Task<bool> CheckLicenseAsync(Guid sessionId, int licenseType)
            => jn.ReleaseLicenseAsync(sessionId, licenseType, Key);

        public virtual Task<int> CheckUserAsync(int licenseType)
            => jn.GetConsumedLicensesCountAsync(licenseType, Key);

        public Task<int> GetConsumedCountAsync(int licenseType) => CheckUserAsync(licenseType);

        public virtual Task<List<ConsumedLicense>> GetConsumedLicensesAsync(int licenseType)
            => jn.GetConsumedLicensesAsync(licenseType, Key);

        public List<int> GetProductCodes() => GetActiveUserList();

        public virtual List<int> GetActiveUserList() => GetLicenseTypes();

        /// <summary>
        /// No product codes unless a subclass lists them.
        /// </summary>
        public virtual List<int> GetLicenseTypes() => new List<int>();

        /// <summary>
        /// Expiry is evaluated at call time.
        /// </summary>
        public LicenseDataEx CreateLicenseData() => new LicenseDataEx(_licenseData, IsExpired(), IsCheated());
    }
}
