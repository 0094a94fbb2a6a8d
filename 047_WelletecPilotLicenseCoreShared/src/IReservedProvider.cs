/*
 * Looks up a reserved amount for one product within one licence.
 */
using System;

namespace Welletec.Pilot.LicenseCoreShared
{
    public interface IReservedProvider
    {
        int GetAmountForProducts(int productId, Guid licenseId);
    }
}
