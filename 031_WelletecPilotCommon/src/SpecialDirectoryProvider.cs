using System;
using System.IO;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Where the programs keep their files. Per-user data lives under
    /// LocalApplicationData/WELLETEC/&lt;product&gt; (the default local cache), machine-wide data under
    /// CommonApplicationData/WELLETEC (on Linux /usr/share/WELLETEC), and files shipped with a
    /// program next to it. Paths are only built here; a caller creates what it needs, except the
    /// temporary folders, which are created when asked for.
    /// </summary>
    public static class SpecialDirectoryProvider
    {
        private const string VENDOR_FOLDER = "WELLETEC";
        private const string SERVER_FOLDER = "Pilot-Server";
        private const string CAD_FARM_CONNECTOR_FOLDER = "CadFarmApp";
        private const string SETTINGS_FILE_NAME = "settings.xml";
        private const string LICENSE_FILE_EXTENSION = ".lic";

        public const string DatabaseFileExtension = ".dbp";
        public const string FileStorageDatabaseFileExtension = ".files.dbp";

        /// <summary>
        /// The same for every program of the suite, because it also names the key ring of the local
        /// data protection: a secret one program stores must stay readable by the others and by
        /// later versions.
        /// </summary>
        public const string ProductName = "Pilot";

        public static string LocalApplicationData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static string LocalApplicationFolder => Path.Combine(LocalApplicationData, VENDOR_FOLDER, ProductName);

        public static string DefaultLocalCacheDirectory => LocalApplicationFolder;

        public static string LocalStorageDirectory => GetLocalStorageDirectory(DefaultLocalCacheDirectory);

        /// <summary>
        /// Where the client kept its databases before the local cache folder could be chosen:
        /// under the user's roaming profile, one folder a login.
        /// </summary>
        public static string OldLocalDatabasesDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), VENDOR_FOLDER, ProductName, "Databases");

        public static string CommonApplicationDataWelletec => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VENDOR_FOLDER);

        public static string CommonApplicationUpdateFolder => Path.Combine(CommonApplicationDataWelletec, "Update");

        /// <summary>
        /// Where the virtual printer drops the documents it prints, for the client to import.
        /// </summary>
        public static string CommonApplicationPrinterFolder => Path.Combine(CommonApplicationDataWelletec, "Printer");

        public static string CadFarmConnectorFolderPath => Path.Combine(CommonApplicationDataWelletec, CAD_FARM_CONNECTOR_FOLDER);

        public static string CadFarmConnectorSettingsFilename => Path.Combine(CadFarmConnectorFolderPath, SETTINGS_FILE_NAME);

        private static string ServerFolder => Path.Combine(CommonApplicationDataWelletec, SERVER_FOLDER);

        public static string ServerSettingsFilename => Path.Combine(ServerFolder, SETTINGS_FILE_NAME);

        public static string ServerReservationSettingsFilename => Path.Combine(ServerFolder, "reservation.xml");

        public static string LdapServerSettingsFilename => Path.Combine(ServerFolder, "ldap.xml");

        public static string ServerDatabasesDirectory => Path.Combine(ServerFolder, "Databases");

        public static string ServerLogsDirectory => Path.Combine(ServerFolder, "Logs");

        public static string LicenseFolder => Path.Combine(ServerFolder, "Licenses");

        /// <summary>
        /// The single license file of server versions that held one license; newer versions keep
        /// each license in LicenseFolder.
        /// </summary>
        public static string LicenseFileName => Path.Combine(ServerFolder, "license" + LICENSE_FILE_EXTENSION);

        public static string ShellExtensionsFolder => Path.Combine(ProgramFolder, "ShellExtensions");

        public static string HelpFilename => GetHelpFilename("index");

        public static string GetLicensesFileName(string name)
        {
            return Path.Combine(LicenseFolder, name + LICENSE_FILE_EXTENSION);
        }

        /// <summary>
        /// Help pages are HTML files in the Help folder next to the program, one per section.
        /// </summary>
        public static string GetHelpFilename(string section)
        {
            return Path.Combine(ProgramFolder, "Help", section + ".html");
        }

        public static string GetLocalDatabasesDirectory(string localCachePath)
        {
            return Path.Combine(localCachePath, "Databases");
        }

        public static string GetLocalDevelopmentDirectory(string localCachePath)
        {
            return Path.Combine(localCachePath, "Development");
        }

        public static string GetLocalStorageDirectory(string localCachePath)
        {
            return Path.Combine(localCachePath, "LocalStorage");
        }

        public static string GetLocalUpdateDirectory(string localCachePath)
        {
            return Path.Combine(localCachePath, "Update");
        }

        public static string GetLogFolder()
        {
            return Path.Combine(LocalApplicationFolder, "Logs");
        }

        public static string GetSystemExtensionsFolder()
        {
            return Path.Combine(ProgramFolder, "Extensions");
        }

        /// <summary>
        /// The program's own folder in the system temporary folder; created if missing.
        /// </summary>
        public static string GetTempPath()
        {
            var path = Path.Combine(Path.GetTempPath(), ProductName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A new unique path in GetTempPath, without an extension; no file is created.
        /// </summary>
        public static string GetTempFileName()
        {
            return Path.Combine(GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// The folder for files handed to the mail program as attachments; created if missing.
        /// </summary>
        public static string GetMapiTempPath()
        {
            var path = Path.Combine(GetTempPath(), "Mapi");
            Directory.CreateDirectory(path);
            return path;
        }

        private static string ProgramFolder => AppDomain.CurrentDomain.BaseDirectory;
    }
}
