/*
 * Computes the server's working directories beneath the machine-wide common application data
 * folder and creates each one on request. It also reports the entry assembly's version. The static
 * Instance shares one object through IBimPathManager, and RemoveFileSafe deletes a file, logging
 * any failure instead of throwing it.
 */
using System;
using System.IO;
using System.Reflection;
using Welletec.Pilot.BimServer.ParserCore;
using log4net;

namespace Welletec.Pilot.BimServer.Process
{
    public class ProcessUtils : IBimPathManager
    {
        public static IBimPathManager Instance = new ProcessUtils();
        public const string SERVER_FRIENDLY_NAME = "Pilot-BIM-Server";

        public string GetBimServerDirectory()
        {
            // Every other directory here is built under this one, so each of those calls also
            // makes sure this root exists.
            var dir = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                           "WELLETEC", SERVER_FRIENDLY_NAME);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }

        public string GetBimServerDatabaseDirectory(Guid databaseId)
        {
            // Each database gets its own folder, named by its id in the default hyphenated Guid
            // format.
            var dir = Path.Combine(
                            GetBimServerDirectory(),
                           "Databases",
                            databaseId.ToString());
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }

        public string GetBimServerMeshesDirectory()
        {
            var dir = Path.Combine(
                            GetBimServerDirectory(),
                           "MeshProcessor");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }

        public Version GetVersion()
        {
            // GetEntryAssembly can be null when the process is hosted from unmanaged code, so the
            // calling assembly's version is used instead.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            return assembly.GetName().Version;
        }

        public string GetBimServerTempDirectory()
        {
            var dir = Path.Combine(GetBimServerDirectory(),
                           "TMP");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Only builds the path and creates no file; if fileName is rooted, Path.Combine returns
        /// fileName unchanged and the temp folder is ignored.
        /// </summary>
        public string GetBimServerTempPath(string fileName)
        {
            return Path.Combine(GetBimServerTempDirectory(),
                           fileName);
        }

        /// <summary>
        /// Any deletion error, such as a file in use or denied access, is logged as a warning and
        /// an error and never rethrown; a path that does not exist is skipped.
        /// </summary>
        public static void RemoveFileSafe(string path, ILog logger)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e)
            {
                logger.Warn($"Can't delete temp file {path}");
                logger.Error(e);
            }
        }
    }
}
