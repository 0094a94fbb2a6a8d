/*
 * Packs the downloaded msi into a zip archive and hands the archive, the package prefix and the
 * bitness to the server updater. The msi is copied into a freshly recreated Source folder beside
 * it, and that folder is zipped into the temp zip path. The msi itself is deleted before the
 * updater starts.
 */
using System;
using System.IO;
using System.IO.Compression;
using log4net;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.BimServer.Process.Updater
{
    class UpdatePackageRunner : IClientUpdateRunner
    {
        private readonly IServerUpdater _serverUpdater;
        private readonly IUpdateFilenameProvider _updateFilenameProvider;
        private readonly IEnvironmentProvider _environmentProvider;

        public UpdatePackageRunner(IServerUpdater serverUpdater, IUpdateFilenameProvider updateFilenameProvider, IEnvironmentProvider environmentProvider)
        {
            _serverUpdater = serverUpdater;
            _updateFilenameProvider = updateFilenameProvider;
            _environmentProvider = environmentProvider;
        }

        public void RunUpdate(string msiFilename)
        {
            var archiveName = _updateFilenameProvider.GetTempUpdateZipFileName();
            // The archive is finished before the msi is deleted, so a failure while zipping leaves
            // the msi in place.
            CompressFileToZip(msiFilename, archiveName);

            FileHelper.DeleteFile(msiFilename);
            var packagePrefix = _updateFilenameProvider.GetPackagePrefix();
            var environment = _environmentProvider.GetEnvironment();
            _serverUpdater.StartUpdateServer(archiveName, packagePrefix, environment);
        }

        private static void CompressFileToZip(string msiFilename, string archiveName)
        {
            // ZipFile.CreateFromDirectory throws if the archive already exists, so any earlier
            // archive is removed first.
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }
            var directory = Path.GetDirectoryName(msiFilename);
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new Exception("Can not find msi directory.");
            }
            var source = Path.Combine(directory, "Source");
            // Recreating Source keeps files from earlier runs out of the archive.
            if (Directory.Exists(source))
            {
                Directory.Delete(source, true);
            }
            Directory.CreateDirectory(source);
            var newName = Path.GetFileName(msiFilename);
            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new Exception("Can not find msi file name.");
            }
            var dest = Path.Combine(source, newName);
            File.Copy(msiFilename, dest, true);
            // With includeBaseDirectory set to true, the single entry is stored as Source/
            // followed by the msi name.
            ZipFile.CreateFromDirectory(source, archiveName, CompressionLevel.Fastest, true);
        }
    }
}
