using Welletec.Pilot.LicenseCoreShared;

namespace Welletec.Pilot.PilotEnterprise
{
    /// <summary>
    /// The licence type the client's context is created with (ContextWrapper.CreateInstance).
    /// </summary>
    public static class ClientTypeCode
    {
        public const int ProenterpriseMdiHost = LicenseCodes.PILOT_ENTERPRISE;
    }
}
