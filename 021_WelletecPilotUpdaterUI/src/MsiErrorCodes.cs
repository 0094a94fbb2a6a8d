/*
 * Maps msiexec exit codes, given as text, to fixed English messages. The lookup matches the string
 * exactly, so "1603" is found while " 1603" or "01603" falls through to the generic message.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Updater.UI
{
    /// <summary>
    /// The meaning of the Windows Installer's exit codes (msiexec), as its documentation gives
    /// them; a code not listed is named by its number.
    /// </summary>
    public static class MsiErrorCodes
    {
        /// <summary>
        /// Some listed codes, such as 1641 and 3010, describe a restart rather than a failure; the
        /// lookup returns their text like any other.
        /// </summary>
        private static readonly Dictionary<string, string> Messages = new Dictionary<string, string>
        {
            { "13", "The data is invalid." },
            { "87", "One of the parameters was invalid." },
            { "1601", "The Windows Installer service could not be accessed." },
            { "1602", "The user cancelled installation." },
            { "1603", "A fatal error occurred during installation." },
            { "1604", "Installation suspended, incomplete." },
            { "1605", "This action is only valid for products that are currently installed." },
            { "1612", "The installation source for this product is not available." },
            { "1618", "Another installation is already in progress." },
            { "1619", "This installation package could not be opened." },
            { "1620", "This installation package could not be opened. It is not a valid Windows Installer package." },
            { "1622", "There was an error opening installation log file." },
            { "1623", "This language of this installation package is not supported by your system." },
            { "1625", "This installation is forbidden by system policy." },
            { "1632", "The temp folder is on a drive that is full or is inaccessible." },
            { "1633", "This installation package is not supported on this platform." },
            { "1638", "Another version of this product is already installed." },
            { "1639", "Invalid command line argument." },
            { "1641", "The installer has initiated a restart." },
            { "1642", "The upgrade cannot be installed because the program to be upgraded may be missing, or the upgrade may update a different version of the program." },
            { "1643", "The patch package is not permitted by system policy." },
            { "1644", "One or more customizations are not permitted by system policy." },
            { "1650", "Invalid command line syntax." },
            { "3010", "A restart is required to complete the install." },
        };

        public static string GetErrorMessage(string errorCode)
        {
            string message;
            // The null check comes first because a Dictionary lookup throws ArgumentNullException
            // on a null key. A null code yields "Windows Installer error ." and an unknown one
            // such as "1234" yields "Windows Installer error 1234.".
            return errorCode != null && Messages.TryGetValue(errorCode, out message)
                ? message
                : "Windows Installer error " + errorCode + ".";
        }
    }
}
