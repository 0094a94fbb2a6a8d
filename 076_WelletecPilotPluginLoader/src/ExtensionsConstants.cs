/*
 * Classifies file paths by case-insensitive suffix, using the invariant culture, to tell extension
 * assemblies and extension configuration files apart from other files. The configuration check
 * reuses the assembly check, so any extension assembly also counts as a parameters source.
 */
using System;

namespace Welletec.Pilot.PluginLoader
{
    public static class ExtensionsConstants
    {
        public const string WEB_EXTENSION_POSTFIX = ".webext.dll";
        public const string WEB_EXTENSION_CONFIGURATION_SOURCE1 = "extension.config.json";
        public const string WEB_EXTENSION_CONFIGURATION_SOURCE2 = "extensions.config.json";

        public const string EXTENSION_POSTFIX = ".ext2.dll";
        public const string SERVER_EXTENSION_POSTFIX = ".servext.dll";
        /// <summary>
        /// Wildcard patterns exist only for the ext2 and legacy postfixes, not for server or web
        /// assemblies.
        /// </summary>
        public const string EXTENSION_SEARCH_PATTERN = "*.ext2.dll";
        public const string LEGACY_EXTENSION_POSTFIX = ".ext.dll";
        public const string LEGACY_EXTENSION_SEARCH_PATTERN = "*.ext.dll";

        public const string USE_NEXT_TASK = "Use next task instead";

        /// <summary>
        /// Calls EndsWith directly on the path, so a null path throws; "Tool.EXT2.DLL" returns
        /// true.
        /// </summary>
        public static bool IsExtensionFile(string filePath)
        {
            return filePath.EndsWith(EXTENSION_POSTFIX, StringComparison.InvariantCultureIgnoreCase)
                || filePath.EndsWith(SERVER_EXTENSION_POSTFIX, StringComparison.InvariantCultureIgnoreCase)
                || filePath.EndsWith(WEB_EXTENSION_POSTFIX, StringComparison.InvariantCultureIgnoreCase)
                || filePath.EndsWith(LEGACY_EXTENSION_POSTFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Only the suffix is compared, so "myextension.config.json" also matches the first
        /// configuration name.
        /// </summary>
        public static bool IsExtensionParametersSourceFile(string filePath)
        {
            return IsExtensionFile(filePath)
                || filePath.EndsWith(WEB_EXTENSION_CONFIGURATION_SOURCE1, StringComparison.InvariantCultureIgnoreCase)
                || filePath.EndsWith(WEB_EXTENSION_CONFIGURATION_SOURCE2, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
