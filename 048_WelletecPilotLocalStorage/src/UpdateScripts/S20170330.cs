/*
 * For version 20170330, clears BaseFileId for files whose range map holds no ranges. It reads
 * objects in batches from a second database, whose path swaps the file-storage extension in the
 * data source path. From each object's actual and previous snapshots it collects file body ids.
 * For each id with a non-empty BaseFileId, a missing map or an empty one resets BaseFileId to
 * Guid.Empty. File info is read and written through the main connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Cache;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20170330 : UpdateDatabaseScript
    {
        private const int LIMIT = 10000;

        public override long Version { get { return 20170330; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            PreUpdate(connection, LIMIT);
        }

        public static void PreUpdate(SQLiteConnection connection, int limit)
        {
            string connectionString = connection.ConnectionString.Split(';')[0];
            string localstorageFilePath = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim('"');
            string filestorageFilePath = localstorageFilePath.Replace(SpecialDirectoryProvider.FileStorageDatabaseFileExtension,
                SpecialDirectoryProvider.DatabaseFileExtension);

            string storageFolder = Path.GetDirectoryName(filestorageFilePath);

            // The second connection comes from LocalStorageDatabaseConnector with maxVersion 0;
            // the file info selector and updater use the main connection.
            using (SQLiteConnection filestorageConnection 
                = new LocalStorageDatabaseConnector().Connect(filestorageFilePath, maxVersion: 0))
            using (FileInfoSelector fileInfoSelector = new FileInfoSelector(connection))
            using (FileInfoUpdater fileInfoUpdater = new FileInfoUpdater(connection))
            using (ObjectsAllGuidsSelector objectIdSelector = new ObjectsAllGuidsSelector(filestorageConnection))
            using (ObjectsAllSelectorLimit objectsAllSelectorLimit = new ObjectsAllSelectorLimit(filestorageConnection))
            {
                foreach (var obj in objectsAllSelectorLimit.EnumerateToUpdate(objectIdSelector, CancellationToken.None, LIMIT))
                {
                    ProcessObject(obj, fileInfoSelector, fileInfoUpdater, storageFolder);
                }
            }
        }

        private static void ProcessObject(DObject obj, FileInfoSelector fileInfoSelector,
            FileInfoUpdater fileInfoUpdater, string rootFolder)
        {
            IEnumerable<Guid> filesId = CollectFiles(obj);
            foreach (Guid fileId in filesId)
            {
                DPilotStorageFileInfo info = fileInfoSelector.Select(fileId);
                // There is nothing to clear when no info exists or BaseFileId is already empty.
                if (info == null || info.BaseFileId == Guid.Empty)
                {
                    continue;
                }
                string filePath = GetFilePath(fileId, rootFolder);
                string mapFilePath = RangedFileHelper.MapFile(filePath);
                // A map with at least one range keeps its BaseFileId; for example, 2 ranges lead
                // to continue, while a missing map file or 0 ranges falls through to the reset.
                if (File.Exists(mapFilePath) && RangeCollection.Deserialize(File.ReadAllBytes(mapFilePath)).Count != 0) continue;
                info.BaseFileId = Guid.Empty;
                fileInfoUpdater.Update(info, fileId);
            }
        }

        /// <summary>
        /// Returns the archive path that DirectoryHelper builds for fileId under Files;
        /// RangedFileHelper derives the map file's path from it.
        /// </summary>
        public static string GetFilePath(Guid fileId, string rootFolder)
        {
            string baseFolder = Path.Combine(rootFolder, "Files");
            return DirectoryHelper.GetFileArchivePath(fileId, baseFolder);
        }

        /// <summary>
        /// Union removes ids repeated across snapshots, so each file is checked once per object.
        /// </summary>
        private static IEnumerable<Guid> CollectFiles(DObject obj)
        {
            return obj.ActualFileSnapshot.Files.Select(x => x.Body.Id)
                .Union(obj.PreviousFileSnapshots.SelectMany(x => x.Files).Select(x => x.Body.Id));
        }
    }
}
