/*
 * Copies one file from an S3 archive into a file-system archive, skipping the download when the
 * local file already matches the object.
 */
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

internal class S3ToFileSystemStrategy : IArchiveCopyStrategy
{
    public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
    {
        return from is FileArchiveS3Writable && to is FileArchiveWritable;
    }

    public async Task CopyAsync(System.Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
    {
        var faFrom = (FileArchiveS3Writable)from;
        var faTo = (FileArchiveWritable)to;

        var sourceFile = DirectoryHelper.GetFileArchivePathS3(fileId, faFrom.RootFolder);
        var destFile = DirectoryHelper.GetFileArchivePath(fileId, faTo.RootFolder);

        bool isFileAlreadyExist = File.Exists(destFile);
        // The && skips the comparison, and its temporary download, when no local file exists; a
        // local file with different content throws FileConflictException from the helper.
        bool isFileAlreadyCorrect = isFileAlreadyExist &&
                                    await FileSystemToS3Strategy.IsSameFileWithS3Async(faFrom, faTo, sourceFile, destFile,
                                        fileId);

        if (isFileAlreadyCorrect)
            return;

        Directory.CreateDirectory(Path.GetDirectoryName(destFile));
        // The object is downloaded straight to its final path once its folder exists.
        await faFrom.S3FileHelper.DownloadFileAsync(sourceFile, destFile);
    }
}
