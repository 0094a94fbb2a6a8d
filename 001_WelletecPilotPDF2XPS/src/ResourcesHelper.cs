/*
 * Maps LicenseState values to localized strings for three uses: a short state label, a longer hint
 * and an exception message. Each method is a switch, and any state it does not list falls to a
 * fallback at the end.
 */
using Welletec.Pilot.PDF2XPS.Properties;

namespace Welletec.Pilot.PDF2XPS
{
    public static class ResourcesHelper
    {
        /// <summary>
        /// None gives the offline label. CheatedLicense, FreeConnections, PluginLicenseRequired and
        /// OverflowLicenseCount all share the no-license label, while Captured and Released each
        /// get their own.
        /// </summary>
        public static string GetLicenseStateText(LicenseState licenseState)
        {
            switch (licenseState)
            {
                case LicenseState.None:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateOffline;
                case LicenseState.Captured:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateCaptured;
                case LicenseState.CheatedLicense:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateNoLicense;
                case LicenseState.FreeConnections:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateNoLicense;
                case LicenseState.PluginLicenseRequired:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateNoLicense;
                case LicenseState.OverflowLicenseCount:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateNoLicense;
                case LicenseState.Released:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.LicenseStateLicenseReleased;
            }
            // Reached only by values the switch does not list; MainMenu lower-cases the result, so
            // an empty string there stays empty.
            return string.Empty;
        }

        /// <summary>
        /// Captured and Released break out of the switch to the null return, as do unlisted values,
        /// so callers get null rather than text for them.
        /// </summary>
        public static string GetLicenseStateHint(LicenseState licenseState)
        {
            switch (licenseState)
            {
                case LicenseState.None:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.OfflineModeHint;
                case LicenseState.Captured: break;
                case LicenseState.CheatedLicense:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.CheatedLicenseHint;
                case LicenseState.FreeConnections:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.NoLicenseFileHint;
                case LicenseState.PluginLicenseRequired:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.NoPluginLicenseHint;
                case LicenseState.OverflowLicenseCount:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.OverflowLicenseHint;
                case LicenseState.Released: break;
            }
            return null;
        }

        /// <summary>
        /// None, FreeConnections, PluginLicenseRequired and OverflowLicenseCount insert their hint
        /// into the {0} of ExceptionStringFormat. For example, OverflowLicenseCount gives that
        /// format with OverflowLicenseHint. Released returns its own message unformatted.
        /// </summary>
        public static string GetLicenseExceptionText(LicenseState licenseState)
        {
            switch (licenseState)
            {
                case LicenseState.None:
                    return string.Format(Welletec.Pilot.PDF2XPS.Properties.Resources.ExceptionStringFormat, Welletec.Pilot.PDF2XPS.Properties.Resources.OfflineModeHint);
                case LicenseState.FreeConnections:
                    return string.Format(Welletec.Pilot.PDF2XPS.Properties.Resources.ExceptionStringFormat, Welletec.Pilot.PDF2XPS.Properties.Resources.NoLicenseFileHint);
                case LicenseState.PluginLicenseRequired:
                    return string.Format(Welletec.Pilot.PDF2XPS.Properties.Resources.ExceptionStringFormat, Welletec.Pilot.PDF2XPS.Properties.Resources.NoPluginLicenseHint);
                case LicenseState.OverflowLicenseCount:
                    return string.Format(Welletec.Pilot.PDF2XPS.Properties.Resources.ExceptionStringFormat, Welletec.Pilot.PDF2XPS.Properties.Resources.OverflowLicenseHint);
                case LicenseState.Released:
                    return Welletec.Pilot.PDF2XPS.Properties.Resources.ExceptionLicenseReleased;
            }
            // Captured, CheatedLicense and unlisted values get an empty message.
            return string.Empty;
        }
    }
}
