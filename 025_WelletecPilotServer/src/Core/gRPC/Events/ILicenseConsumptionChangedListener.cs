/*
 * Declares a callback reporting a license, its type and its consumed count.
 */
using System;

namespace Welletec.Pilot.Server.Core.gRPC.Events
{
    public interface ILicenseConsumptionChangedListener
    {
        void OnLicenseConsumptionChanged(Guid licenseId, int licenseType, int consumedCount);
    }
}
