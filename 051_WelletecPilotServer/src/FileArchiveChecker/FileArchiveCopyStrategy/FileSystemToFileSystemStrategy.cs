/*
 * Copies one archived file between two file-system archives. It does nothing when an identical
 * copy already exists and raises FileConflictException when a different one does.
 */
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

internal class FileSystemToFileSystemStrategy : IArchiveCopyStrategy
{
    public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
    {
        return from is FileArchiveWritable && to is FileArchiveWritable;
    }

    public Task CopyAsync(Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
    {
        var faFrom = (FileArchiveWritable)from;
        var faTo = (FileArchiveWritable)to;

        var sourceArchiveFile = DirectoryHelper.GetFileArchivePath(fileId, faFrom.RootFolder);
        var destArchiveFile = DirectoryHelper.GetFileArchivePath(fileId, faTo.RootFolder);

        // Equal MD5 hashes make a repeated copy a no-op, so the operation can run again over files
        // already moved; differing content is never overwritten.
        if (File.Exists(destArchiveFile))
        {
            if (FileHelper.ComputeMd5(sourceArchiveFile).Equals(FileHelper.ComputeMd5(destArchiveFile)))
                return Task.CompletedTask;
            throw new FileConflictException(
                $"The different file with the same name {destArchiveFile} already exist on disk. Please delete it manually.");
        }

        // The target subfolder may not exist yet; CreateDirectory leaves an existing one as it is.
        Directory.CreateDirectory(Path.GetDirectoryName(destArchiveFile));
        File.Copy(sourceArchiveFile, destArchiveFile);

        return Task.CompletedTask;
    }
}
