/*
 * Chooses the settings file path, falling back to the default server settings file when none is
 * given, logs the choice, and logs an error if that file is missing.
 */
using System.IO;
using log4net;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class ConfigFileNameResolver
    {
        public static string Resolve(ILog logger, string configFileName)
        {
            var resolvedConfigFileName = configFileName;
            if (string.IsNullOrEmpty(configFileName))
                resolvedConfigFileName = SpecialDirectoryProvider.ServerSettingsFilename;

            logger.InfoFormat("Service is using config file: \"" + resolvedConfigFileName + "\"");
            // A missing file is only logged; the path is still returned to the caller.
            if (!File.Exists(resolvedConfigFileName))
                logger.Error("Failed to load settings file " + resolvedConfigFileName);
            return resolvedConfigFileName;
        }
    }
}
