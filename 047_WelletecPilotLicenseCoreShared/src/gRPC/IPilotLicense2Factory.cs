/*
 * Creates IPilotLicense2 objects from LicenseData plus a corruption flag, or free ones.
 */
namespace Welletec.Pilot.LicenseCoreShared.gRPC
{
    public interface IPilotLicense2Factory
    {
        IPilotLicense2 Create(LicenseData licenseData, bool isCorrupted);
        
        IPilotLicense2 CreateFree();
    }
}
