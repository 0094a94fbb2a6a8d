/*
 * Finds files that are stored in the archives but have no database record, and moves them out to a
 * target folder. StartWorkAsync reads every archive's file records into one set of file ids.
 * EnumerateOverFileArchiveOnDiskAsync then walks the stored files of each archive and hands each
 * unmatched one to MoveFile or MoveFileFromS3Async. Move failures are absorbed into HasErrors,
 * which decides the final Ready or Error state. The work starts on its own task as soon as the
 * constructor finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public class FileArchiveCleaningOperation : FileArchiveOperationBase, IFileArchiveMigrationOperation
    {
        private readonly string _targetFolder;
        private readonly IFileArchivesContainer _fileArchive;
        private readonly IServerStorageFactory _storageFactory;

        public FileArchiveCleaningOperation(string dbName,
            IDatabaseConnectionData connectionData,
            IFileArchiveAsync fileArchive,
            string targetFolder,
            IFileArchiveOperationLogger logger,
            IServerStorageFactory storageFactory) : base(dbName, connectionData, logger)
        {
            _targetFolder = targetFolder;
            // Only a container of several archives is accepted, since both the record lookup and
            // the file walk iterate its Archives; anything else is rejected at construction.
            _fileArchive = fileArchive as IFileArchivesContainer;
            if (_fileArchive == null)
            {
                throw new ArgumentException("Incorrect FA");
            }

            _storageFactory = storageFactory;
            // Started last so every field is set before StartWorkAsync runs on the background
            // task; the returned task is not kept, so callers follow progress through State and
            // the counters.
            Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
        }

        protected override async Task StartWorkAsync()
        {
            TotalSize = MatchedCount = 0;
            State = FileArchiveCheckOperationState.InProgress;
            CheckedCount = 0;
            HasErrors = false;

            using (var pool = _storageFactory.GetStoragePool(_connectionData))
            using (var storageReader = pool.Reader)
            {
                // TotalCount is the number of stored files, not of records, matching CheckedCount,
                // which rises once per stored file.
                TotalCount = await FaUtil.CountOverFileArchiveOnDiskAsync(_fileArchive);
                var files = new List<(Guid fileId, Guid objectId, Guid faId)>();
                foreach (var writableFileArchive in _fileArchive.Archives)
                {
                    files.AddRange(await storageReader.GetAllFilesArchiveEntriesAsync(writableFileArchive.Id));
                }
                // The set is shared by all archives: a file id recorded under any archive keeps a
                // same-named file in every archive, and duplicate ids collapse to one entry.
                var filesMap = new HashSet<Guid>();
                foreach (var file in files)
                {
                    filesMap.Add(file.fileId);
                }
                await EnumerateOverFileArchiveOnDiskAsync(filesMap);
                filesMap.Clear();
                State = HasErrors ? FileArchiveCheckOperationState.Error : FileArchiveCheckOperationState.Ready;
            }
        }

        public long TotalSize { get; set; }

        public long MatchedCount { get; set; }

        private async Task EnumerateOverFileArchiveOnDiskAsync(HashSet<Guid> files2FaMap)
        {
            foreach (var fa in _fileArchive.Archives)
            {
                foreach (var file in await FaUtil.EnumerateFileArchiveAsync(fa))
                {
                    CheckedCount++;
                    // A name that is not a Guid leaves fid as Guid.Empty, so such a file counts as
                    // unmatched and is moved too; e.g. a stray 'readme.txt' raises MatchedCount.
                    Guid.TryParse(Path.GetFileName(file), out var fid);
                    if (Guid.Empty == fid || !files2FaMap.Contains(fid))
                    {
                        MatchedCount++;
                        if (fa is FileArchiveS3Writable s3Fa)
                        {
                            await MoveFileFromS3Async(s3Fa, file, _targetFolder);
                        }
                        else 
                        {
                            MoveFile(file, _targetFolder);
                        }
                    }
                }
            }
        }   

        private void MoveFile(string sourceFile, string toFolder)
        {
            try
            {
                // Only the file name is kept, so the file lands directly in the target folder;
                // File.Move throws if a file of that name is already there, and like any other
                // failure here this only sets HasErrors and the walk goes on.
                File.Move(sourceFile, Path.Combine(toFolder, Path.GetFileName(sourceFile)));
            }
            catch
            {
                HasErrors = true;
            }
        }

        private async Task MoveFileFromS3Async(FileArchiveS3Writable s3Fa, string sourceFile, string targetFolder)
        {
            try
            {
                // For S3 archives the object is downloaded into the target folder, using the path
                // converted to its S3 form; any exception only sets HasErrors.
                await s3Fa.S3FileHelper.DownloadFileAsync(S3FileHelper.PathConvertToS3(sourceFile), targetFolder);
            }
            catch
            {
                HasErrors = true;
            }
        }
    }
}
