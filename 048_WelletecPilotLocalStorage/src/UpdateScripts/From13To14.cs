/*
 * Moves file data into the FileStorage layout before the version stamp. It finds the storage
 * folder from the database path and refuses to run unless the drive has free space of at least
 * twice the folder's size. It then copies every file under FileArchive into a revision keyed by
 * its file name. Finally it replays pending edits under Changed, rebuilding each as a new revision
 * from a base file plus stored 32 KB parts and registering it as the object's editing file.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    static class From13To14
    {
        public const string UPDATE =
@"
PRAGMA user_version = 20141014;
";

        /// <summary>
        /// Lists all files under a folder recursively; a missing folder yields an empty sequence,
        /// and Union drops duplicate paths.
        /// </summary>
        private static IEnumerable<string> CollectFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return new string[0];
             
            return Directory.GetFiles(folder)
                .Union(Directory.GetDirectories(folder).SelectMany(x => CollectFiles(x)));
        }

        /// <summary>
        /// Returns the names of directories exactly three levels below the folder, parsed as GUIDs;
        /// a name that is not a GUID makes the Guid constructor throw during enumeration.
        /// </summary>
        private static IEnumerable<Guid> CollectGuids(string storageFolder)
        {
            var level1 = Directory.GetDirectories(storageFolder);
            var level2 = level1.SelectMany(x => Directory.GetDirectories(x));
            var level3 = level2.SelectMany(x => Directory.GetDirectories(x));
            return level3.Select(x => new Guid(Path.GetFileNameWithoutExtension(x)));
        }

        public static void PreUpdate(SQLiteConnection connection)
        {
            // Takes the first semicolon-separated part and keeps what follows its first '=',
            // without quotes: Data Source="D:\store\local.db";Version=3 gives D:\store\local.db.
            var connectionString = connection.ConnectionString.Split(';')[0];
            var path = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim('"');
            var localFolder = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(localFolder))
                throw new InvalidOperationException();

            var currentSize = DirectoryHelper.Size(localFolder);
            var rootPath = Path.GetPathRoot(localFolder);
            var driveInfo = new DriveInfo(rootPath);
            var availableFreeSpace = driveInfo.AvailableFreeSpace;
            // A 500 MB folder needs 1000 MB available; the message shows the figure in megabytes
            // with one decimal.
            var requiredSize = 2 * currentSize;

            if (requiredSize > availableFreeSpace)
            {
                throw new PilotException("Not enough free disk space when upgrading. The upgrade needs a total of {0}Mb free space on disk '{1}'. Please free an additional disk space.",
                    (requiredSize / (1024f * 1024)).ToString("F1"),
                    rootPath);
            }

            var fileStorage = new FileStorage(localFolder, null, null);
            var fileArchiveFolder = Path.Combine(localFolder, "FileArchive");
            var arhciveFiles = CollectFiles(fileArchiveFolder);
            foreach (var archiveFile in arhciveFiles)
            {
                // The name without extension must be a GUID; it becomes the id of a revision
                // created over an empty base and filled with the archived bytes.
                var archiveFileId = Path.GetFileNameWithoutExtension(archiveFile);
                if (string.IsNullOrEmpty(archiveFileId))
                    throw new InvalidOperationException();

                var fileId = new Guid(archiveFileId);
                using (var fileToArchive = File.OpenRead(archiveFile))
                using (var stream = fileStorage.CreateRevision(fileId, FileStorageStream.Empty))
                {
                    fileToArchive.CopyTo(stream);
                }
            }

            // Size of one stored change part; parts lie back to back in the revision.
            const int chunkSize = 32768;

            // add previous changes
            using (var objectSelector = new ObjectSelector(connection))
            {
                var changedFolder = Path.Combine(localFolder, "Changed");
                // Without a Changed folder there are no pending edits, and the step ends here.
                if (!Directory.Exists(changedFolder))
                    return;

                IEnumerable<Guid> ids = CollectGuids(changedFolder);
                foreach (Guid objectId in ids)
                {
                    var obj = objectSelector.Select(objectId);
                    var fileChanges = new FileChanges(changedFolder, objectId);
                    if (!fileChanges.HasChanges())
                        continue;

                    FileStorageStream stream;

                    var baseFileId = fileChanges.GetEditingFile();
                    // An edit based on an existing file needs the object to locate that file, so
                    // it is skipped when the object is missing.
                    if (baseFileId != Guid.Empty && obj == null)
                        continue;

                    if (baseFileId != Guid.Empty)
                    {
                        // Searches current files and all snapshot files; First throws if none has
                        // the base body id.
                        var download = obj.Files.Union(
                            obj.FilesSnapshots.SelectMany(x => x.Files))
                            .First(x => x.Body.Id == baseFileId);

                        stream = fileStorage.CreateDownload(new NFile(download));
                    }
                    else
                    {
                        stream = FileStorageStream.Empty;
                    }

                    var revisionId = Guid.NewGuid();
                    using (stream)
                    using (var revisionStream = fileStorage.CreateRevision(revisionId, stream))
                    {
                        // Uses the recorded new length, or the base stream's length if none was
                        // stored.
                        var newLength = fileChanges.GetNewLength() ?? stream.Length;
                        revisionStream.SetLength(newLength);

                        // Example: a length of 70000 gives 3 parts at offsets 0, 32768 and 65536,
                        // the last holding 70000 % 32768 = 4464 bytes; an exact multiple keeps a
                        // full last part.
                        int partsCount = (int)Math.Ceiling(((double)revisionStream.Length) / chunkSize);
                        for (int partNumber = 0; partNumber < partsCount; ++partNumber)
                        {
                            // Parts without stored data are not written over.
                            if (!fileChanges.PartExists(partNumber))
                                continue;

                            revisionStream.Position = chunkSize * (long)partNumber;
                            var isLastPart = (partNumber == partsCount - 1);
                            var count = isLastPart && newLength % chunkSize != 0 ? newLength % chunkSize : chunkSize;

                            var data = new byte[count];
                            var partData = fileChanges.ReadPart(partNumber);
                            // A stored part shorter than its slot is padded with zeros, and a
                            // longer one is cut to the slot size.
                            Array.Copy(partData, data, Math.Min(count, partData.Length));
                            revisionStream.Write(data, 0, data.Length);
                        }
                    }

                    var newLastWriteTime = fileChanges.GetNewLastWriteTime();
                    if (newLastWriteTime.HasValue)
                        fileStorage.SetLastWriteTime(revisionId, newLastWriteTime.Value);

                    // Registered only after the revision stream is closed and its optional write
                    // time is set.
                    fileStorage.SetEditingFileId(objectId, revisionId);
                }
            }
        }
    }
}
