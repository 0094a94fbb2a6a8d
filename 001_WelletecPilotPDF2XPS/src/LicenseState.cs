namespace Welletec.Pilot.PDF2XPS
{
    /// <summary>
    /// State of the licence key the plug-in borrows for a conversion.
    /// </summary>
    public enum LicenseState
    {
        None,
        Captured,
        CheatedLicense,
        FreeConnections,
        PluginLicenseRequired,
        OverflowLicenseCount,
        Released
    }
}
