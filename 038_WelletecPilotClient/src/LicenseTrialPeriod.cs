using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// When the main window's licence strips show the licence's end, from what the server sends
    /// (MainViewModelBase.OnLicenseInfoReceived): only a trial ends at ValidTo (a bought licence's
    /// ValidTo ends its updates, not its use).
    /// </summary>
    public static class LicenseTrialPeriod
    {
        /// <summary>
        /// A trial whose period has not ended: the attention strip shows until when it runs.
        /// </summary>
        public static bool IsRunning(LicenseExternalData license, DateTime now)
        {
            return license != null && license.IsTrial && !license.IsExpired && license.ValidTo >= now;
        }

        /// <summary>
        /// A trial whose period has ended: the error strip's hint says so.
        /// </summary>
        public static bool HasEnded(LicenseExternalData license, DateTime now)
        {
            return license != null && license.IsTrial && (license.IsExpired || license.ValidTo < now);
        }
    }
}
