/*
 * Base for every license kind built from LicenseData. It holds the data, the lease store and a
 * corruption flag. Release, consumed counts and active lease records go to the store, keyed by Id.
 * Subclasses supply validity, expiry, codes and acquisition. For acquisition they use
 * ThrowIfCorrupted, GetReservationId and AcquireStoreAsync, which sends the built request to the
 * store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using JsonConverter = Welletec.Pilot.JsonConverter;

namespace Licensing
{
    internal abstract class LicenseBase : IPilotLicense2
    {
        protected readonly LicenseData licenseData;
        protected readonly ILicenseLeaseStore leaseStore;
        /// <summary>
        /// Not readonly, because ExpiringLicense.ApplyLicense can set it after the base constructor
        /// has run.
        /// </summary>
        protected bool isCorrupted;

        public abstract System.DateTime Validity { get; }
        protected abstract void SetValidity(System.DateTime value);

        public abstract bool IsExpired();

        public abstract Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, System.Threading.CancellationToken ct = default);

        public abstract IReadOnlyCollection<int> GetLicenseCodes();

        protected LicenseBase(LicenseData licenseData, bool isCorrupted, ILicenseLeaseStore leaseStore)
        {
            this.licenseData = licenseData ?? throw new System.ArgumentNullException(TextResources.GetString17());
            this.leaseStore = leaseStore ?? throw new System.ArgumentNullException(TextResources.GetString26());
            this.isCorrupted = isCorrupted;
        }

        public System.Guid Id => licenseData.Id;

        public bool IsCorrupted()
        {
            return isCorrupted;
        }

        public virtual bool Supports(int licenseType)
        {
            // This default builds the code collection on every call. ExpiringLicense overrides it
            // with a direct set lookup.
            return GetLicenseCodes().Contains(licenseType);
        }

        public virtual async Task ReleaseAsync(LicenseLease lease, System.Threading.CancellationToken ct = default)
        {
            if (lease == null)
                throw new System.ArgumentNullException(TextResources.GetString31());
            // A lease whose LicenseId differs from this license's Id is rejected before the store
            // is reached.
            if (lease.LicenseId != Id)
                throw new System.InvalidOperationException(TextResources.GetString34() + Id + TextResources.GetString35() + lease.LicenseId);

            await leaseStore.ReleaseAsync(lease.LeaseId, ct);
        }

        public virtual Task<int> GetConsumedCountAsync(int licenseType)
        {
            return leaseStore.GetCountAsync(Id, licenseType);
        }

        public virtual Task<IReadOnlyCollection<LeaseRecord>> GetConsumedAsync(int licenseType)
        {
            return leaseStore.GetActiveAsync(Id, licenseType);
        }

        public LicenseDataEx GetLicenseData()
        {
            // A snapshot pairing the stored data with the current expiry result and corruption
            // flag.
            return new LicenseDataEx(licenseData, IsExpired(), isCorrupted);
        }

        protected void ThrowIfCorrupted()
        {
            if (isCorrupted)
                throw new JsonConverter.LicenseException(TextResources.GetString19());
        }

        protected static System.Guid? GetReservationId(ReservationRule reservation)
        {
            // A missing rule yields a null id, so the store request carries no reservation.
            return reservation?.ReservationId;
        }

        protected Task<LicenseLease> AcquireStoreAsync(LeaseAcquireStoreRequest r, System.Threading.CancellationToken ct)
        {
            // Every subclass acquisition passes through here, so a null request never reaches the
            // store.
            if (r == null)
                throw new System.ArgumentNullException(TextResources.GetString28());
            return leaseStore.AcquireAsync(r, ct);
        }
    }
}
