/*
 * Chooses the server settings file name, falling back to SpecialDirectoryProvider's default when
 * the given name is null or empty, and logs the choice.
 */
using Welletec.Pilot.Common;
using log4net;
using System.IO;

namespace Welletec.Pilot.Server
{
    public class ConfigFileNameResolver
    {
        public static string Resolve(ILog logger, string configFileName)
        {
            var settingsFilename = configFileName;
            if (string.IsNullOrEmpty(configFileName))
            {
                settingsFilename = SpecialDirectoryProvider.ServerSettingsFilename;
            }

            logger.InfoFormat("Service is using config file: \"" + settingsFilename + "\"");

            // A missing file is only logged and the name is still returned, so the caller must
            // handle the failed load.
            if (!File.Exists(settingsFilename))
            {
                logger.Error(@"Failed to load settings file " + settingsFilename);
            }

            return settingsFilename;
        }
    }
}
