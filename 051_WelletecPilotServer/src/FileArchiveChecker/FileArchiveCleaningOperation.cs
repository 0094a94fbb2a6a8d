/*
 * Finds files stored in the archives of a file-archive container that no database entry refers to,
 * and moves them into a target folder. The constructor requires the archive to be a container and
 * starts the work task. StartWorkAsync counts the files on disk, loads the database entries of
 * every archive into a set of file ids, and then walks each archive's files. A file whose name is
 * not a Guid, or whose id is not in the set, is counted as matched and moved. Move failures only
 * set HasErrors, which decides between Completed and CompletedWithError.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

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
      // Only a container exposes the Archives list walked below, so any other archive type is
      // rejected here with ArgumentException.
      _fileArchive = fileArchive as IFileArchivesContainer;
      if (_fileArchive == null)
        throw new ArgumentException("Incorrect FA");
      _storageFactory = storageFactory;
      // Work starts on a background task that nothing awaits, so every field must already be
      // assigned before this line.
      _ = Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
    }

    protected override async Task StartWorkAsync()
    {
      MatchedCount = TotalSize = 0;
      State = FileArchiveCheckOperationState.Running;
      CheckedCount = 0;
      HasErrors = false;

      using (var pool = _storageFactory.GetStoragePool(_connectionData))
      using (var storageReader = pool.Reader)
      {
        TotalCount = await FaUtil.CountOverFileArchiveOnDiskAsync(_fileArchive);

        // Entries from all archives are collected together, so a file listed under any archive of
        // the container counts as referenced.
        var files2map = new List<(Guid id, Guid objectId, Guid attributeId)>();
        foreach (var archive in _fileArchive.Archives)
        {
          files2map.AddRange(await storageReader.GetAllFilesArchiveEntriesAsync(archive.Id));
        }

        // A HashSet makes each per-file lookup constant time; duplicate ids across archives
        // collapse into one entry.
        var filesMap = new HashSet<Guid>();
        foreach (var file in files2map)
          filesMap.Add(file.id);

        await EnumerateOverFileArchiveOnDiskAsync(filesMap);
        filesMap.Clear();
      }

      State = !HasErrors ? FileArchiveCheckOperationState.Completed : FileArchiveCheckOperationState.CompletedWithError;
    }

    private async Task EnumerateOverFileArchiveOnDiskAsync(HashSet<Guid> files2FaMap)
    {
      foreach (var fa in _fileArchive.Archives)
      {
        var filesList = await FaUtil.EnumerateFileArchiveAsync(fa);
        foreach (var file in filesList)
        {
          CheckedCount++;
          var fileName = Path.GetFileName(file);
          // When the name does not parse, id stays Guid.Empty, so names such as temporary or
          // foreign files count as unreferenced and get moved.
          Guid.TryParse(fileName, out var id);
          if (Guid.Empty == id || !files2FaMap.Contains(id))
          {
            // The count rises before the move, so it includes moves that later fail.
            MatchedCount++;
            // S3 files go through the archive's S3 helper using a converted path, while other
            // archives are moved with File.Move on the local path.
            if (fa is FileArchiveS3Writable s3Fa)
              await MoveFileFromS3Async(s3Fa, file, _targetFolder);
            else
              MoveFile(file, _targetFolder);
          }
        }
      }
    }

    public long TotalSize { get; set; }
    public long MatchedCount { get; set; }

    private void MoveFile(string sourceFile, string toFolder)
    {
      try
      {
        var f = Path.GetFileName(sourceFile);
        // File.Move throws if the target already holds a file of that name; the catch below turns
        // that into HasErrors.
        File.Move(sourceFile, Path.Combine(toFolder, f));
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
        var fileNameS3 = S3FileHelper.PathConvertToS3(sourceFile);
        await s3Fa.S3FileHelper.DownloadFileAsync(fileNameS3, targetFolder);
      }
      catch
      {
        HasErrors = true;
      }
    }
  }
}
