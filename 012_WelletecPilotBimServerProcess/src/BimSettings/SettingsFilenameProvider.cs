/*
 * Places service_settings.xml in the BIM server directory, and works the path out again on every
 * access.
 */
using System.IO;

namespace Welletec.Pilot.BimServer.Process.BimSettings
{
    internal class SettingsFilenameProvider : ISettingsFilenameProvider
    {
        public string ServiceSettingsFilename => Path.Combine(ProcessUtils.Instance.GetBimServerDirectory(), "service_settings.xml");
    }
}
