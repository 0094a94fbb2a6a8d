/*
 * Enforces per-product seat limits on a license that may also carry reservations. Each consume
 * path first validates the session through CheckLicense. It then gathers counts from
 * AsyncDataProvider and from the workplaces map built out of the license's products. Finally it
 * hands AsyncDataProvider a callback that throws OverflowLicenseCountException once a limit is
 * reached. Releases and consumed counts also go through AsyncDataProvider, keyed by this license's
 * Key.
 */
namespace Licensing2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Welletec.Pilot.JsonConverter;
    using Welletec.Pilot.LicenseCoreShared;
    using Licensing;

    class ReservationLicense : LicenseBase
    {
        protected readonly IReservedProvider reservedProvider;
        /// <summary>
        /// Maps each product's LicenseCode to its workplace count and is filled once in the
        /// constructor. An indexer lookup for a product missing from the license throws
        /// KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<int, int> workplaces;

        internal ReservationLicense(LicenseData licenseData, License license, DateTime expirationDate, bool isLocal,
                                    IReservedProvider reservationProvider, ILicenseStorage storage)
            : base(licenseData, isLocal, storage)
        {
            validFrom = expirationDate;
            reservedProvider = reservationProvider;
            InitializeLicense(license, storage);
            // ToDictionary throws ArgumentException if two products share a LicenseCode.
            this.workplaces = license.Products.ToDictionary(x => x.LicenseCode, x => x.Workplaces);
        }

        /// <summary>
        /// Rejects in this order: license type 0, then a cheated license, then a type absent from
        /// activeUsers (reported as an overflow with limit 0). Every failure happens before any
        /// data provider call.
        /// </summary>
        private void CheckLicense(UserSession sessionParams)
        {
            if (sessionParams.LicenseType == 0)
                throw new LicenseException(TextResources.GetString39());
            if (IsCheated())
                throw new CheatedLicenseException();
            if (!activeUsers.Contains(sessionParams.LicenseType))
                throw new OverflowLicenseCountException(sessionParams.LicenseType, 0, typeof(ReservationLicense));
        }

        public override async Task<(List<UserSession> sessions, bool status)> ConsumeReservedLicenseAsync(UserSession sessionParams,
                                                                                              ReservationRule reservationRule)
        {
            CheckLicense(sessionParams);

            // Both counts are awaited before the consume call and captured by the callback. The
            // limit check therefore compares these snapshots, not values read inside the provider.
            var reservedCount = AsyncDataProvider.GetReservedConsumedLicensesCountAsync(reservationRule);
            var currentLicensesAllowed = await reservedCount;

            var consumedCount = AsyncDataProvider.GetConsumedLicensesCountAsync(reservationRule.ProductId, Key);
            var consumedForProduct = await consumedCount;
            var workplacesForProduct = workplaces[reservationRule.ProductId];

            var license = AsyncDataProvider.ConsumeReservedLicenseAsync(sessionParams,
                reservationRule,
                () =>
                {
                    // Example: with MaxCount 3, a reserved count of 3 throws here, while a count
                    // of 2 passes on to the workplace check.
                    if (currentLicensesAllowed >= reservationRule.MaxCount)
                        throw new OverflowLicenseCountException(reservationRule.ProductId, reservationRule.MaxCount, typeof(ReservationLicense));
                    if (consumedForProduct >= workplacesForProduct)
                        throw new OverflowLicenseCountException(reservationRule.ProductId, workplaces[reservationRule.ProductId], typeof(ReservationLicense));
                });

            (List<UserSession> sessions, bool status) consumeResult = await license;
            return consumeResult;
        }

        public override async Task<(List<UserSession> sessions, bool status)> ConsumeLicenseAsync(UserSession sessionParams)
        {
            CheckLicense(sessionParams);

            // The number of seats reserved for this product under this license. A null provider
            // means no seats are reserved.
            var allowedCount = reservedProvider?.GetAmountForProducts(sessionParams.LicenseType, Key) ?? 0;

            if (allowedCount > 0)
            {
                var enumerable = await ((ConsumedLicenseSource)this).GetConsumedLicensesAsync(sessionParams.LicenseType);
                // Consumed licenses that carry a ReservationId already occupy reserved seats. They
                // are subtracted so that only the still-unused reservations are held back from
                // ordinary sessions.
                var forEmergenceConsumedCount = enumerable.Count(c => c.ReservationId.HasValue);
                allowedCount -= forEmergenceConsumedCount;
            }

            var consumedCount = await CheckUserAsync(sessionParams.LicenseType);
            // Example: 10 workplaces with 4 reserved seats, 1 of them consumed through a
            // reservation, gives allowedCount 3. That leaves 7 seats for ordinary sessions, and if
            // 7 are already consumed the callback throws.
            var quantityAllowedForUser = workplaces[sessionParams.LicenseType] - allowedCount;  //max-allowed

            var license = AsyncDataProvider.ConsumeLicenseAsync(Key,
                sessionParams,
                () =>
                {
                    if (consumedCount >= quantityAllowedForUser)
                        throw new OverflowLicenseCountException(sessionParams.LicenseType, workplaces[sessionParams.LicenseType], typeof(ReservationLicense));
                });

            (List<UserSession> sessions, bool status) consumeResult = await license;
            return consumeResult;
        }

        /// <summary>
        /// The release is scoped to this license by passing Key along with the session and license
        /// type.
        /// </summary>
        public override Task<bool> ReleaseLicenseAsync(Guid sessionId, int licenseType)
        {
            return AsyncDataProvider.ReleaseLicenseAsync(sessionId, licenseType, Key);
        }

        public override async Task<int> CheckUserAsync(int licenseType)
        {
            return  await AsyncDataProvider.GetConsumedLicensesCountAsync(licenseType, Key);
        }

        /// <summary>
        /// At this level the license never expires; ExpiringLicense overrides this with a date
        /// check.
        /// </summary>
        public override bool IsExpired() => false;
    }
}
