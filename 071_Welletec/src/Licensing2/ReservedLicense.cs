/*
 * A paid license with per-product workplace limits. Requests without a reservation rule go to
 * AcquireForProduct, which adds an amount from IReservedProvider. Requests with a rule go to
 * AcquireReserved, which first checks that the rule belongs to this license and product. Both
 * paths run CheckProductAllowed and then pass the product's Workplaces to the store as a limit.
 * The base class never reports it expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.LicenseCoreShared.gRPC;
using Licensing;
using JsonConverter = Welletec.Pilot.JsonConverter;

namespace Licensing2
{
    internal class ReservedLicense : Licensing.ExpiringLicense
    {
        protected readonly IReservedProvider reservedProvider;
        /// <summary>
        /// Maps each product code to its Workplaces. Unlike licenseCodes, ToDictionary throws on a
        /// duplicate code, so a License listing one code twice fails construction.
        /// </summary>
        protected readonly Dictionary<int, int> productLimits;

        internal ReservedLicense(LicenseData licenseData, License license, bool isCorrupted,
            IReservedProvider reservedProvider, ILicenseLeaseStore leaseStore, DateTime assemblyLastModified)
            : base(licenseData, isCorrupted, leaseStore)
        {
            if (license == null)
                throw new ArgumentNullException(TextResources.GetString33());
            this.reservedProvider = reservedProvider ?? throw new ArgumentNullException(TextResources.GetString27());

            // Must come before ApplyLicense, whose corruption check compares ValidTo against this
            // time.
            assemblyTime = assemblyLastModified;
            ApplyLicense(license);

            productLimits = license.Products.ToDictionary(p => p.LicenseCode, p => p.Workplaces);
        }

        public override Task<LicenseLease> AcquireAsync(LicenseAcquireRequest request, System.Threading.CancellationToken ct = default)
        {
            if (request == null)
                throw new ArgumentNullException(TextResources.GetString28());

            // The rule's presence alone picks the path.
            return request.ReservationRule == null
                ? AcquireForProduct(request.LicenseType, request.LeaseOwner, ct)
                : AcquireReserved(request.LicenseType, request.ReservationRule, request.LeaseOwner, ct);
        }

        public override bool IsExpired()
        {
            // Always false here, so ValidTo never blocks acquisition. TemporaryLicense overrides
            // this with a time check.
            return false;
        }

        protected virtual Task<LicenseLease> AcquireForProduct(int licenseType,
            LeaseOwner owner, System.Threading.CancellationToken ct)
        {
            CheckProductAllowed(licenseType);

            // The provider's amount for this product and license is sent with the request. The
            // reserved path sends 0 instead.
            int amount = reservedProvider.GetAmountForProducts(licenseType, Id);

            return AcquireStoreAsync(new LeaseAcquireStoreRequest(
                    Id,
                    licenseType,
                    null,
                    productLimits[licenseType],
                    null,
                    null,
                    amount,
                    owner),
                ct);
        }

        protected virtual Task<LicenseLease> AcquireReserved(int licenseType,
            ReservationRule reservation, LeaseOwner owner, System.Threading.CancellationToken ct)
        {
            if (reservation == null)
                throw new ArgumentNullException(TextResources.GetString37());
            // A rule issued for another license or another product is refused before any limit is
            // looked up.
            if (reservation.LicenseId != Id)
                throw new JsonConverter.LicenseException(TextResources.GetString29());
            if (reservation.ProductId != licenseType)
                throw new JsonConverter.LicenseException(TextResources.GetString38());

            CheckProductAllowed(licenseType);

            return AcquireStoreAsync(new LeaseAcquireStoreRequest(
                    Id,
                    reservation.ProductId,
                    reservation.ReservationId,
                    productLimits[reservation.ProductId],
                    null,
                    reservation.MaxCount,
                    0,
                    owner),
                ct);
        }

        /// <summary>
        /// Checks run in a fixed order. Type 0 fails first, then corruption with
        /// CheatedLicenseException, then unsupported types. A corrupted license asked for type 0
        /// therefore reports the type-0 error.
        /// </summary>
        protected void CheckProductAllowed(int licenseType)
        {
            if (licenseType == 0)
                throw new JsonConverter.LicenseException(TextResources.GetString39());

            if (IsCorrupted())
                throw new JsonConverter.CheatedLicenseException();

            if (!Supports(licenseType))
            {
                throw new JsonConverter.OverflowLicenseCountException(licenseType, 0, typeof(ReservedLicense));
            }
        }
    }
}
