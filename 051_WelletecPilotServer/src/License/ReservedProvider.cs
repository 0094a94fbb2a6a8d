/*
 * Reports how many units are reserved for one product under one license. It asks the settings
 * connector with a one-element product array.
 */
using System;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Core.Config;

namespace Welletec.Pilot.Server.License
{
    public class ReservedProvider : IReservedProvider
    {
        private readonly IReservationSettingsConnector _settingsConnector;

        public ReservedProvider(IReservationSettingsConnector settingsConnector)
        {
            _settingsConnector = settingsConnector;
        }
        public int GetAmountForProducts(int productId, Guid licenseId)
        {
            var reserved = _settingsConnector.GetAmountForProducts(new [] {productId}, licenseId);
            // A null answer from the connector counts as zero reserved.
            return reserved != null ? reserved[productId] : 0;
        }
    }
}
