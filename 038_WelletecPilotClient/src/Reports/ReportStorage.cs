/*
 * Keeps a report's file content as a local working copy on top of the object's stored file
 * snapshots. On the first edit, SetData copies the current file to a new id in local file storage
 * and records that id as the object's actual file id. Later reads and writes go to that copy until
 * CommitChanges adds it to the object through a repository modifier, or RevertChanges clears the
 * record. GetActualFileVersionId chooses the current file: the recorded working id if there is
 * one, otherwise the latest report body file. HasChanges is true exactly when that id is not among
 * the object's stored files, and each edit, commit or revert raises Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Client.Reports
{
    public class ReportStorage : IReportStorage
    {
        private readonly IContextWrapper _context;

        public event EventHandler<ReportStorageChangedEventArgs> Changed;

        public ReportStorage(IContextWrapper context)
        {
            this._context = context;
        }

        /// <summary>
        /// Example: the stored files are A and B, and after SetData the working id C is recorded; C
        /// matches neither, so the result is true. With no recorded id the actual id is a stored
        /// file, so the result is false, and an object with no file at all also gives false.
        /// </summary>
        public bool HasChanges(Guid reportId)
        {
            var obj = _context.GetRepository().GetObject(reportId);
            var actualFileId = GetActualFileVersionId(obj);
            if (actualFileId == null)
                return false;

            return GetAllObjectFiles(obj).All(x => x.Id != actualFileId.Value);

        }

        /// <summary>
        /// Returns DateTime.MinValue when there is no current file, or when that file has not been
        /// copied into local file storage yet.
        /// </summary>
        public DateTime GetLastModifiedTime(Guid reportId)
        {
            var obj = _context.GetRepository().GetObject(reportId);
            var actualFileId = GetActualFileVersionId(obj);
            if (actualFileId == null)
                return DateTime.MinValue;

            var fileStorage = _context.GetFileStorage();
            if (!fileStorage.Exists(actualFileId.Value))
                return DateTime.MinValue;

            return fileStorage.GetLastWriteTime(actualFileId.Value);
        }

        public void CommitChanges(Guid reportId, string fileName)
        {
            CommitChanges(reportId);
        }


        public void CommitChanges(Guid reportId)
        {
            var repository = _context.GetRepository();
            var fileStorage = _context.GetFileStorage();
            var obj = repository.GetObject(reportId);

            var modifier = repository.NewModifier();
            var objectModifier = modifier.EditObject(obj.Id);
            
            // A snapshot is requested only when the current snapshot already holds files.
            if (obj.ActualFileSnapshot.Files.Any())
                objectModifier.CreateSnapshot(string.Empty);

            if (!HasChanges(obj.Id))
                throw new InvalidOperationException("There is nothing to commit");

            var actualFileId = GetActualFileVersionId(obj);
            if (actualFileId == null)
                throw new InvalidOperationException("There is nothing to commit");

            var file = GetLatesFile(obj);
            if (file == null)
                throw new InvalidOperationException("There is no file in the snapshots");

            // The order matters: the working file is frozen and added, and the modifier is
            // applied; only then is the working id cleared, so afterwards GetActualFileVersionId
            // resolves through the snapshots instead of the local record.
            fileStorage.Freeze(actualFileId.Value);
            objectModifier.AddLocalFile(actualFileId.Value, file.Name, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow, fileStorage);
            modifier.Apply();
            fileStorage.ClearActualFileId(obj.Id);
            Changed?.Invoke(this, new ReportStorageChangedEventArgs(DataObjects.Create(obj)));
        }

        public void RevertChanges(Guid reportId)
        {
            var repository = _context.GetRepository();
            var fileStorage = _context.GetFileStorage();
            var obj = repository.GetObject(reportId);

            // With the record cleared, GetActualFileVersionId falls back to the latest stored body
            // file, so HasChanges turns false and GetData returns stored content again.
            fileStorage.ClearActualFileId(obj.Id);
            Changed?.Invoke(this, new ReportStorageChangedEventArgs(DataObjects.Create(obj)));
        }

        /// <summary>
        /// An explicit fileVersionId overrides the current file. An object whose data is not loaded
        /// yields an empty array instead of an error.
        /// </summary>
        public byte[] GetData(Guid objId, Guid? fileVersionId)
        {
            var fileStorage = _context.GetFileStorage();
            var repository = _context.GetRepository();
            var obj = repository.GetObject(objId);
            if (obj.DataState != DataState.Loaded)
            {
                return new byte[] {};
            }
            var actualFileId = fileVersionId ?? GetActualFileVersionId(obj);
            if (actualFileId == null)
            {
                throw new InvalidOperationException("Object does not contain report files");
            }

            using (var sourceStream = OpenOrCreate(actualFileId.Value, obj, fileStorage))
            using (var memoryStream = new MemoryStream())
            {
                sourceStream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public void SetData(Guid objId, Func<IDataObject, byte[]> getData)
        {
            var fileStorage = _context.GetFileStorage();
            var repository = _context.GetRepository();
            var obj = repository.GetObject(objId);
            if (obj.DataState != DataState.Loaded)
            {
                throw new InvalidOperationException("Object is not loaded yet");
            }

            var actualFileId = GetActualFileVersionId(obj);
            if (actualFileId == null)
            {
                throw new InvalidOperationException("Object does not contain report files");
            }

            // This runs on the first edit only: the current stored content is copied under a fresh
            // id and that id is recorded, so the write below goes to the copy. From then on
            // HasChanges is true and later edits reuse the same copy.
            if (!HasChanges(obj.Id))
            {
                var newFileId = Guid.NewGuid();
                using (var sourceStream = OpenOrCreate(actualFileId.Value, obj, fileStorage))
                using (var fileOutput = fileStorage.Create(newFileId, sourceStream))
                {
                    fileStorage.SetActualFileId(objId, newFileId);
                    actualFileId = newFileId;
                }
            }

            var dataObject = DataObjects.Create(obj);
            using (var stream = new MemoryStream(getData(dataObject)))
            using (var fileStream = fileStorage.Open(actualFileId.Value))
            {
                stream.CopyTo(fileStream);
                // This truncates leftovers: writing 60 bytes over a 100-byte file would otherwise
                // leave the last 40 old bytes in place.
                fileStream.SetLength(stream.Length);
            }
            Changed?.Invoke(this, new ReportStorageChangedEventArgs(dataObject));
        }
        public Guid? GetActualFileVersionId(IObject obj)
        {
            var fileStorage = _context.GetFileStorage();
            var newfileId = fileStorage.GetActualFileId(obj.Id);
            if (newfileId != null)
                return newfileId.Value;

            var lastFile = GetLatesFile(obj);
            return lastFile == null ? null : lastFile.Id;
        }

        /// <summary>
        /// Files of the current snapshot come first, then those of previous snapshots from newest
        /// to oldest; after filtering to report body files, the first one wins.
        /// </summary>
        private INFile GetLatesFile(IObject obj)
        {
            return obj.ActualFileSnapshot.Files
                    .Union(obj.PreviousFileSnapshots.OrderByDescending(s => s.Created).SelectMany(x => x.Files))
                    .GetOnlyProjectBodyFiles()
                    .FirstOrDefault();
        }

        /// <summary>
        /// A file not yet in local storage is created there from the object's matching file entry.
        /// An id the object does not know throws ArgumentException.
        /// </summary>
        private FileStorageStream OpenOrCreate(Guid fileId, IObject obj, IFileStorage fileStorage)
        {
            if (!fileStorage.Exists(fileId))
            {
                var file = GetAllObjectFiles(obj).FirstOrDefault(x => x.Id == fileId);
                if (file == null)
                {
                    throw new ArgumentException($"Object doesn't contain a report file with specified fileId: {fileId}");
                }
                return fileStorage.Create(file);
            }

            return fileStorage.Open(fileId);
        }

        /// <summary>
        /// An unordered set of every file in the current and previous snapshots, used to tell
        /// stored files apart from a working copy.
        /// </summary>
        private IEnumerable<INFile> GetAllObjectFiles(IObject obj)
        {
            return obj.ActualFileSnapshot.Files
                .Union(obj.PreviousFileSnapshots.SelectMany(x => x.Files));
        }
    }
}
