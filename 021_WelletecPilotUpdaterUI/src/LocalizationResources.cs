/*
 * Serves localized UI strings as static properties, each looking up its fixed key on every read.
 * The dictionary behind them is created on first access from the XAML-backed resources, or can be
 * replaced by assigning Dictionary. Each lookup locks on the current dictionary object before
 * calling it.
 */
namespace Welletec.Pilot.Updater.UI
{
    public static class LocalizationResources
    {
        internal static ILocalizationDictionary Instance;

        public static ILocalizationDictionary Dictionary
        {
            get
            {
                if (Instance == null)
                    Instance = LocalizationResourcesInternal.GetInstance();
                return Instance;
            }
            // Assigning null makes the next read of Dictionary create the default XAML-backed
            // instance again.
            set { Instance = value; }
        }

        #region repository keys

        /// <summary>
        /// No value is cached, so a dictionary assigned later is used by the next read of any
        /// property.
        /// </summary>
        public static string AnotherInstallation { get { return GetLocalizedValue("AnotherInstallation"); } }

        public static string SystemHasNotBeenChangedFormatString { get { return GetLocalizedValue("SystemHasNotBeenChangedFormatString"); } }

        public static string ErrorDuringInstallationFormatString { get { return GetLocalizedValue("ErrorDuringInstallationFormatString"); } }

        public static string ErrorSuccessRebootRequired { get { return GetLocalizedValue("ErrorSuccessRebootRequired"); } }

        public static string ErrorAppNotClosed { get { return GetLocalizedValue("ErrorAppNotClosed"); } }

        public static string ErrorSuccessRebootInitiated { get { return GetLocalizedValue("ErrorSuccessRebootInitiated"); } }

        public static string CriticalErrorDuringInstallationSeeLogFormatString { get { return GetLocalizedValue("CriticalErrorDuringInstallationSeeLogFormatString"); } }


        #endregion

        /// <summary>
        /// Returns localized value from current localization dictionary
        /// </summary>
        public static string GetLocalizedValue(string key)
        {
            // Reading Dictionary here may create the default instance first.
            lock (Dictionary)
                return Dictionary.GetLocalizedValue(key);
        }
    }
}
