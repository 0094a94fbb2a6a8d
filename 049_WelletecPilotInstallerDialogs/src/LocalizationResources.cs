/*
 * Gives typed static access to localized strings held by a single LocalizationResourcesInternal
 * instance. The static constructor fetches that instance before any property runs. Each property
 * passes its own name as the lookup key to GetLocalizedValue, which locks the shared instance,
 * indexes it and casts the result to string.
 */
namespace Welletec.Pilot.Installer.Dialogs
{
    public static class LocalizationResources
    {
        /// <summary>
        /// Set once by the static constructor and used both as the lookup store and as the lock
        /// object.
        /// </summary>
        private static readonly LocalizationResourcesInternal dictionary;

        static LocalizationResources()
        {
            dictionary = LocalizationResourcesInternal.GetInstance();
        }

        /// <summary>
        /// Every key equals its property name, so renaming a property does not change the key, but
        /// a changed key string must also match an entry in the resource store.
        /// </summary>
        public static string CancelInstallation{get{return GetLocalizedValue("CancelInstallation");}}
        public static string Cancel{get{return GetLocalizedValue("Cancel");}}
        public static string strActionCanceled{get{return GetLocalizedValue("strActionCanceled");}}
        public static string strCanceling{get{return GetLocalizedValue("strCanceling");}}
        public static string strInstallationStateUnknown{get{return GetLocalizedValue("strInstallationStateUnknown");}}
        public static string strInstallComplete{get{return GetLocalizedValue("strInstallComplete");}}
        public static string strInstalling{get{return GetLocalizedValue("strInstalling");}}
        public static string strInstallLicenseTerms{get{return GetLocalizedValue("strInstallLicenseTerms");}}
        public static string strInstallThankyou{get{return GetLocalizedValue("strInstallThankyou");}}
        public static string strMessageInitialize{get{return GetLocalizedValue("strMessageInitialize");}}
        public static string strPleaseWaitWhileCanceling{get{return GetLocalizedValue("strPleaseWaitWhileCanceling");}}
        public static string strPleaseWaitWhileInstalling{get{return GetLocalizedValue("strPleaseWaitWhileInstalling");}}
        public static string strPleaseWaitWhileRepairing{get{return GetLocalizedValue("strPleaseWaitWhileRepairing");}}
        public static string strPleaseWaitWhileUninstalling{get{return GetLocalizedValue("strPleaseWaitWhileUninstalling");}}
        public static string strRepairComplete{get{return GetLocalizedValue("strRepairComplete");}}
        public static string strRepairing{get{return GetLocalizedValue("strRepairing");}}
        public static string strRepairThankyou{get{return GetLocalizedValue("strRepairThankyou");}}
        public static string strUninstallComplete{get{return GetLocalizedValue("strUninstallComplete");}}
        public static string strUninstalling{get{return GetLocalizedValue("strUninstalling");}}
        public static string strUninstallThankyou{get{return GetLocalizedValue("strUninstallThankyou");}}
        public static string strUpdateComplete{get{return GetLocalizedValue("strUpdateComplete");}}

        /// <summary>
        /// Messages for a missing license file and for password entry checks.
        /// </summary>
        public static string LicenseFileNotFound { get { return GetLocalizedValue("LicenseFileNotFound"); } }
        public static string strEnterPassword { get { return GetLocalizedValue("strEnterPassword"); } }
        public static string strPasswordsNotEqual { get { return GetLocalizedValue("strPasswordsNotEqual"); } }


        /// <summary>
        /// These two messages are the results that PathSystemNameValidationRule reports.
        /// </summary>
        public static string StringContainsIncorrectSymbols { get { return GetLocalizedValue("StringContainsIncorrectSymbols"); } }
        public static string StringIsNotInCorrectFormat { get { return GetLocalizedValue("StringIsNotInCorrectFormat"); } }

        /// <summary>
        /// These entries are format strings for string.Format; for example, SilentUpdateViewModel
        /// fills strTitleUpdateFormat with the product name.
        /// </summary>
        public static string strTitleInstallFormat { get { return GetLocalizedValue("strTitleInstallFormat"); } }
        public static string strTitleRepairFormat { get { return GetLocalizedValue("strTitleRepairFormat"); } }
        public static string strTitleUninstallFormat { get { return GetLocalizedValue("strTitleUninstallFormat"); } }
        public static string strTitleUpdateFormat { get { return GetLocalizedValue("strTitleUpdateFormat"); } }
        public static string strUpdating { get { return GetLocalizedValue("strUpdating"); } }
        public static string strPleaseWaitWhileUpdating { get { return GetLocalizedValue("strPleaseWaitWhileUpdating"); } }

        public static string strFailed { get { return GetLocalizedValue("strFailed"); } }
        /// <summary>
        /// Also a format string, so its placeholders must match the arguments its callers pass.
        /// </summary>
        public static string InstallDirDialogDescriptionFormat { get { return GetLocalizedValue("InstallDirDialogDescriptionFormat"); } }

        public static string strDowngrade { get { return GetLocalizedValue("strDowngrade"); } }

        /// <summary>
        /// Read through the same lookup as the UI texts, so its value depends on the resource store
        /// rather than being fixed here.
        /// </summary>
        public static string ServerUri { get { return GetLocalizedValue("ServerUri"); } }

        /// <summary>
        /// The key is spelled exactly as strRestarRequired, so the resource entry must use that
        /// spelling.
        /// </summary>
        public static string strRestarRequired { get { return GetLocalizedValue("strRestarRequired"); } }
        public static string PackageErrorFormatString { get { return GetLocalizedValue("PackageErrorFormatString"); } }

        /// <summary>
        /// The lock serializes lookups from different threads on the shared instance. The cast
        /// keeps a null result as null and throws InvalidCastException when a stored value is not a
        /// string.
        /// </summary>
        public static string GetLocalizedValue(string key)
        {
            lock (dictionary)
            {
                return (string)dictionary[key];
            }
        }
    }
}
