/*
 * For version 20160907, sets IsFrozen on stored file info from .readonly marker files. It finds
 * the storage folder from the connection's data source and walks the Files tree for extensionless,
 * GUID-named files. For each file that already has an info row, IsFrozen is set to whether a
 * fileId.readonly marker exists in that file's archive folder, and the row is saved.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage.Cache;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S20160907 : UpdateDatabaseScript
    {
        private const int LIMIT = 10000;

        private static IEnumerable<string> CollectFiles(string folder)
        {
            return !Directory.Exists(folder)
                ? new string[0]
                : Directory.GetFiles(folder).Where(f => f != null && string.IsNullOrEmpty(Path.GetExtension(f))).Union(
                    Directory.GetDirectories(folder).SelectMany(x => CollectFiles(x)));
        }

        public override long Version { get { return 20160907; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            PreUpdate(connection, LIMIT);
        }

        public static void PreUpdate(SQLiteConnection connection, int limit)
        {
            string connectionString = connection.ConnectionString.Split(';')[0];
            string filePath = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim('"');

            string storageFolder = Path.GetDirectoryName(filePath);
            IEnumerable<string> filePaths = CollectFiles(Path.Combine(storageFolder, "Files"));

            using (FileInfoSelector fileInfoSelector = new FileInfoSelector(connection))
            using (FileInfoUpdater fileInfoUpdater = new FileInfoUpdater(connection))
            {
                foreach (string localFile in filePaths)
                {
                    string fileName = Path.GetFileNameWithoutExtension(localFile);
                    // An empty name throws and stops the migration, while names that are not GUIDs
                    // are simply skipped.
                    if (string.IsNullOrEmpty(fileName))
                        throw new InvalidOperationException();
                    Guid fileId;
                    if (!Guid.TryParse(fileName, out fileId))
                        continue;
                    // Files without an info row are skipped rather than created.
                    DPilotStorageFileInfo info = fileInfoSelector.Select(fileId);
                    if (info == null) 
                        continue;

                    // IsFrozen is set in both directions, so a missing marker clears a flag that
                    // was set before.
                    info.IsFrozen = IsFrozen(fileId, storageFolder);
                    fileInfoUpdater.Update(info, fileId);

                }
            }
        }

        private static bool IsFrozen(Guid fileId, string storageFolder)
        {
            string baseFolder = Path.Combine(storageFolder, "Files");
            return File.Exists(GetReadOnlyInfoFilePath(fileId, baseFolder));
        }

        /// <summary>
        /// The parameter named storageFolder receives the Files folder here, so the marker is
        /// fileId.readonly inside that file's archive folder under Files.
        /// </summary>
        private static string GetReadOnlyInfoFilePath(Guid fileId, string storageFolder)
        {
            return Path.Combine(DirectoryHelper.GetFileArchivePath(fileId, storageFolder), fileId + ".readonly");
        }
    }
}
