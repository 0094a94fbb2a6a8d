/*
 * Resolves the per-user folders the viewer works in and creates each folder on first access so
 * callers can write to it at once. Roaming settings and logs live under the roaming application
 * data folder. Temp files, screenshots and search indexes live under a local root that a registry
 * value can override. That registry lookup runs again on every access, so a changed value takes
 * effect without restarting. On platforms other than Windows, or when the registry read fails, the
 * default local folder is used.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Win32;
using Welletec.Pilot.Common;


namespace Welletec.Pilot.Bim.DataProvider
{
    public static class DirectoryProvider
    {
        /// <summary>
        /// Registry key under the current user hive; the System subkey is appended to it when the
        /// cache path is looked up.
        /// </summary>
        private static readonly string ProductSection = @"SOFTWARE\WELLETEC\" + SpecialDirectoryProvider.ProductName;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DirectoryProvider));
        private const string SETTINGS_FOLDER_NAME = "Settings";
        private const string SYSTEM_SECTION_REG_NAME = "System";
        private const string CURRENT_CACHE_PATH_REG_NAME = "CurrentCachePath";

        /// <summary>
        /// The local root is re-resolved on every call, so the returned path follows the registry
        /// value at the time of the call. CreateDirectory also creates any missing parent folders.
        /// </summary>
        public static string GetViewerTempDirectory()
        {
            var folder = Path.Combine(LocalApplicationViewerDirectory, "Temp");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static string GetViewerScreenShotDirectory()
        {
            var folder = Path.Combine(LocalApplicationViewerDirectory, "Screenshots");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// Per-user roaming path, not affected by the registry override, for example
        /// &lt;ApplicationData&gt;\WELLETEC\&lt;ProductName&gt;\Pilot-BIM-Viewer\Settings.
        /// </summary>
        public static string RoamingApplicationSettingsFolder
        {
            get
            {
                var settingsFolder = Path.Combine(ApplicationData, SpecialDirectoryProvider.ProductName, "Pilot-BIM-Viewer", SETTINGS_FOLDER_NAME);
                if (!Directory.Exists(settingsFolder))
                {
                    Directory.CreateDirectory(settingsFolder);
                }

                return settingsFolder;
            }
        }

        /// <summary>
        /// Goes through GetViewerTempDirectory, so the Temp folder is created before its
        /// SearchIndexes subfolder.
        /// </summary>
        public static string IndexesCacheDirectory
        {
            get
            {
                var tempFolder = GetViewerTempDirectory();
                var folder = Path.Combine(tempFolder, "SearchIndexes");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }

        /// <summary>
        /// Returns a file path, not a folder; only the Logs folder is created here, and the log
        /// file itself is left to the logger.
        /// </summary>
        public static string LogFile
        {
            get
            {
                var folder = Path.Combine(ApplicationData, SpecialDirectoryProvider.ProductName, "Logs");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return Path.Combine(folder, "bim_viewer.log");
            }
        }

        /// <summary>
        /// Folder of the assembly that holds this class, not of the calling or entry assembly.
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static string DefaultLocalApplicationClientDirectory => Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WELLETEC"), SpecialDirectoryProvider.ProductName);
        /// <summary>
        /// Resolution order: non-Windows gives the default; on Windows a CurrentCachePath string
        /// under the System subkey wins; a missing key, a missing value or any exception falls back
        /// to the default.
        /// </summary>
        private static string LocalApplicationClientDirectory
        {
            get
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return DefaultLocalApplicationClientDirectory;

                try
                {
                    var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                    var registryKeyName = ProductSection + "\\" + SYSTEM_SECTION_REG_NAME;
                    using (var systemSection = baseKey.OpenSubKey(registryKeyName))
                    {
                        string cachePath = null;
                        if (systemSection != null)
                        {
                            // The as-cast turns a value that is not a string into null, which then
                            // selects the default path.
                            cachePath = systemSection.GetValue(CURRENT_CACHE_PATH_REG_NAME) as string;
                        }
                        // When the registry value exists it is used as the root as it stands, for
                        // example <cache> gives viewer folders under <cache>\Pilot-BIM-Viewer.
                        return cachePath ?? DefaultLocalApplicationClientDirectory;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed so that path lookups keep working without
                    // registry access.
                    _logger.Error(ex);
                    return DefaultLocalApplicationClientDirectory;
                }
            }
        }

        private static string ApplicationData => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WELLETEC");
        /// <summary>
        /// Base for the Temp and Screenshots folders; it follows whichever local root the property
        /// above resolves.
        /// </summary>
        private static string LocalApplicationViewerDirectory => Path.Combine(LocalApplicationClientDirectory, "Pilot-BIM-Viewer");
    }
}
