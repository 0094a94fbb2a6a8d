/*
 * Builds every update file path inside an Update folder under the BIM server directory, and
 * reports the process bitness as the environment string. The msi name is the package prefix, then
 * x64 or x86, then .msi. The local file name therefore uses the same prefix and bitness that the
 * server package lookup uses.
 */
using System;
using System.IO;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    class UpdateFilenameProvider : IUpdateFilenameProvider, IEnvironmentProvider
    {
        public string GetMsiUpdateFileName()
        {
            var filetype = GetEnvironment();
            var fullFilename = GetPackagePrefix() + filetype + ".msi";
            return Path.Combine(GetUpdateDirectory(), fullFilename);
        }

        public string GetPackagePrefix()
        {
            return "Pilot-BIM-server_";
        }

        public string GetTempUpdateFileName()
        {
            return Path.Combine(GetUpdateDirectory(), "update.tmp");
        }

        public string GetTempUpdateZipFileName()
        {
            return Path.Combine(GetUpdateDirectory(), "update.zip");
        }

        public string GetEnvironment()
        {
            return Environment.Is64BitProcess ? "x64" : "x86";
        }

        private string GetUpdateDirectory()
        {
            var directory = Path.Combine(ProcessUtils.Instance.GetBimServerDirectory(), "Update");
            // Every path getter calls this method, so the folder is created on demand and callers
            // never see it missing.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }
    }
}
