/*
 * For version 20160819, fills in file and object storage info from marker files kept beside the
 * database. It takes the storage folder from the connection's data source path and walks the Files
 * tree for extensionless, GUID-named files. For each such file it records whether its ranged
 * stream is full and which base file its .base sidecar names. It then opens a second database,
 * whose path swaps the file-storage extension for the plain database extension. From that database
 * it reads the File type and records, for each File object, the actual file id stored under Rels.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Cache;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    // ReSharper disable once InconsistentNaming
    class S20160819 : UpdateDatabaseScript
    {
        /// <summary>
        /// Page size passed to EnumerateToUpdate when the object pass reads objects in batches.
        /// </summary>
        private const int LIMIT = 10000;

        /// <summary>
        /// Recursively gathers the extensionless files under folder. A missing folder yields an
        /// empty sequence, and Union drops repeated paths.
        /// </summary>
        private static IEnumerable<string> CollectFiles(string folder)
        {
            return !Directory.Exists(folder)
                ? new string[0]
                : Directory.GetFiles(folder).Where(f => f != null && string.IsNullOrEmpty(Path.GetExtension(f))).Union(
                    Directory.GetDirectories(folder).SelectMany(x => CollectFiles(x)));
        }

        public override long Version { get { return 20160819; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            PreUpdate(connection, LIMIT);
        }

        public static void PreUpdate(SQLiteConnection connection, int limit)
        {
            // Takes the data source from the first ;-separated pair, so it must be the first key
            // and its path must not contain a semicolon; for example, Data Source="x.db";Version=3
            // yields x.db after cutting at the first = and trimming the quotes.
            string connectionString = connection.ConnectionString.Split(';')[0];
            string localstorageFilePath = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim('"');
            // If the file-storage extension is not in the path, Replace returns the path unchanged
            // and the second connection opens the same file.
            string filestorageFilePath = localstorageFilePath.Replace(SpecialDirectoryProvider.FileStorageDatabaseFileExtension,
                SpecialDirectoryProvider.DatabaseFileExtension);

            string storageFolder = Path.GetDirectoryName(localstorageFilePath);

            using (FileInfoSelector fileInfoSelector = new FileInfoSelector(connection))
            using (FileInfoUpdater fileInfoUpdater = new FileInfoUpdater(connection))
            using (ObjectInfoSelector objectInfoSelector = new ObjectInfoSelector(connection))
            using (ObjectInfoUpdater objectInfoUpdater = new ObjectInfoUpdater(connection))
            {
                UpdateIsFullAndBaseFileId(storageFolder, fileInfoSelector, fileInfoUpdater);
                // The second connection is used only for the object pass and is closed before the
                // shared selectors and updaters are disposed.
                using (SQLiteConnection filestorageConnection = Connect(filestorageFilePath))
                {
                    UpdateActualFileId(filestorageConnection, storageFolder, objectInfoSelector, objectInfoUpdater);
                }
            }
        }

        /// <summary>
        /// Opens a connection with DatabaseSettings for the path; the caller owns the connection
        /// and must dispose it.
        /// </summary>
        private static SQLiteConnection Connect(string filePath, int maxVersion = int.MaxValue)
        {
            SQLiteConnection connection = new SQLiteConnection();
            var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(filePath);
            connection.ConnectionString = connectionStringBuilder.ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Names that are not GUIDs are skipped and an empty name throws. Each GUID-named file is
        /// opened as a RangedFileStream only long enough to read IsFull, and the stream is closed
        /// before the base id is looked up.
        /// </summary>
        private static void UpdateIsFullAndBaseFileId(string storageFolder, FileInfoSelector fileInfoSelector, FileInfoUpdater fileInfoUpdater)
        {
            IEnumerable<string> filePaths = CollectFiles(Path.Combine(storageFolder, "Files"));

            foreach (string filePath in filePaths)
            {
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                if (string.IsNullOrEmpty(fileName))
                    throw new InvalidOperationException();
                Guid fileId;
                if (!Guid.TryParse(fileName, out fileId))
                    continue;
                using (RangedFileStream localRangedFileStream = RangedFileStream.Open(filePath))
                {
                    SetIsFull(localRangedFileStream.IsFull, fileInfoSelector, fileId, fileInfoUpdater);
                }
                SetBaseFileId(storageFolder, fileId, fileInfoSelector, fileInfoUpdater);
            }
        }

        /// <summary>
        /// Stores the GUID read from the file's .base sidecar as BaseFileId. Nothing is written if
        /// there is no sidecar, or if the stored BaseFileId already equals the file's own id. A
        /// missing info row starts from a new DPilotStorageFileInfo.
        /// </summary>
        private static void SetBaseFileId(string storageFolder, Guid fileId, FileInfoSelector fileInfoSelector, FileInfoUpdater fileInfoUpdater)
        {
            var fileInfo = GetBaseFileId(fileId, storageFolder);
            if (fileInfo == null)
                return;
            var info = fileInfoSelector.Select(fileId);
            if (info != null && info.BaseFileId == fileId)
                return;
            if (info == null)
            {
                info = new DPilotStorageFileInfo();
            }

            info.BaseFileId = fileInfo.Value;
            fileInfoUpdater.Update(info, fileId);
        }

        /// <summary>
        /// Writes only when no info exists or IsFull differs; for example, a stored true with value
        /// true returns without an update.
        /// </summary>
        private static void SetIsFull(bool value, FileInfoSelector fileInfoSelector, Guid fileId, FileInfoUpdater fileInfoUpdater)
        {
            var info = fileInfoSelector.Select(fileId);
            if (info != null && info.IsFull == value)
                return;
            if (info == null)
            {
                info = new DPilotStorageFileInfo();
            }
            info.IsFull = value;
            fileInfoUpdater.Update(info, fileId);
        }

        private static void UpdateActualFileId(SQLiteConnection localStorageConnection, string storageFolder,
            ObjectInfoSelector objectInfoSelector, ObjectInfoUpdater objectInfoUpdater)
        {
            DMetadata metadata;
            List<MType> types;

            using (MetadataSelector metadataSelector = new MetadataSelector(localStorageConnection))
            {
                metadata = metadataSelector.Select();
                if (metadata == null)
                    return;

                types = metadata.Types;
            }

            using (ObjectsAllGuidsSelector objectIdSelector = new ObjectsAllGuidsSelector(localStorageConnection))
            using (ObjectsAllSelectorLimit objectsAllSelectorLimit = new ObjectsAllSelectorLimit(localStorageConnection))
            {
                // Single needs exactly one type named File; if there are none or several it throws
                // and stops the migration.
                MType type = types.Single(t => t.Name == "File");
                // Objects are read LIMIT at a time and filtered to the File type in memory after
                // loading.
                foreach (var obj in objectsAllSelectorLimit.EnumerateToUpdate(objectIdSelector, CancellationToken.None, LIMIT).Where(o => o.TypeId == type.Id))
                {
                    Guid? actualFileId = GetActualFileId(obj.Id, storageFolder);
                    if (actualFileId != null)
                    {
                        SetActualFileId(obj.Id, actualFileId.Value, objectInfoSelector, objectInfoUpdater);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the write when ActualFileId already matches. Otherwise it sets ActualFileId,
        /// creating the info if there is none, and saves it under objId.
        /// </summary>
        public static void SetActualFileId(Guid objId, Guid fileId, ObjectInfoSelector objectInfoSelector, ObjectInfoUpdater objectInfoUpdater)
        {
            var info = objectInfoSelector.Select(objId);
            if (info != null && info.ActualFileId == fileId)
                return;
            if (info == null)
            {
                info = new DPilotStorageObjectInfo { ActualFileId = fileId };
            }
            info.ActualFileId = fileId;
            objectInfoUpdater.Update(info, objId);
        }

        /// <summary>
        /// The Rels marker must contain exactly 16 bytes, or the Guid constructor throws; a missing
        /// marker returns null.
        /// </summary>
        public static Guid? GetActualFileId(Guid objId, string rootFolder)
        {
            string filePath = GetActualFileIdPath(objId, rootFolder);
            if (!File.Exists(filePath))
                return null;
            return new Guid(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Works like GetActualFileId, but reads the file's .base sidecar under Files.
        /// </summary>
        public static Guid? GetBaseFileId(Guid fileId, string rootFolder)
        {
            string filePath = GetBaseFileInfoFilePath(fileId, rootFolder);
            if (!File.Exists(filePath))
                return null;
            return new Guid(File.ReadAllBytes(filePath));
        }
        /// <summary>
        /// The path is the archive folder that DirectoryHelper computes for objId under Rels, with
        /// the id string as the file name.
        /// </summary>
        private static string GetActualFileIdPath(Guid objId, string rootFolder)
        {
            string baseFolder = Path.Combine(rootFolder, "Rels");
            return Path.Combine(DirectoryHelper.GetFileArchivePath(objId, baseFolder), objId.ToString());
        }
        /// <summary>
        /// Uses the same archive-folder scheme under Files, naming the file as the file id with a
        /// .base suffix.
        /// </summary>
        private static string GetBaseFileInfoFilePath(Guid fileId, string rootFolder)
        {
            string baseFolder = Path.Combine(rootFolder, "Files");
            return Path.Combine(DirectoryHelper.GetFileArchivePath(fileId, baseFolder), fileId + ".base");
        }
    }
}
