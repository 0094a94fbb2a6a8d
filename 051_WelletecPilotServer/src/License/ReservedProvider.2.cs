/*
 * Returns how many units of one product are reserved under a license. It asks the settings
 * connector for an amount map covering just that product and reads the entry keyed by the product
 * id. A null result from the connector gives 0.
 */
using System;
using System.Collections.Generic;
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
            var results = _settingsConnector.GetAmountForProducts(new List<int>{productId}, licenseId);
            if (results == null)
            {
                return 0;
            }

            return results[productId];
        }
    }
}
