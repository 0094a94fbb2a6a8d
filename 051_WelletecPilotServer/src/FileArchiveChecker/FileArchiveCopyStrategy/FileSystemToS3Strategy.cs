/*
 * Copies one archived file from a file-system archive to an S3 archive, uploading only when the
 * object is absent. Its static comparison helper is also used by S3ToFileSystemStrategy. It
 * settles the case where both sides already hold the file.
 */
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

internal class FileSystemToS3Strategy : IArchiveCopyStrategy
{
    public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
    {
        return from is FileArchiveWritable && to is FileArchiveS3Writable;
    }

    public async Task CopyAsync(System.Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
    {
        var faFrom = (FileArchiveWritable)from;
        var faTo = (FileArchiveS3Writable)to;

        var sourceFile = DirectoryHelper.GetFileArchivePath(fileId, faFrom.RootFolder);
        var destFile = DirectoryHelper.GetFileArchivePathS3(fileId, faTo.RootFolder);

        bool isFileExistOnS3Disk = await faTo.S3FileHelper.IsFileExistAsync(destFile).ConfigureAwait(false);
        if (isFileExistOnS3Disk)
        {
            // The helper returns true or throws, so after this line the flag is true only for
            // identical content; a different object stops the copy with FileConflictException.
            isFileExistOnS3Disk = await IsSameFileWithS3Async(faTo, faFrom, destFile, sourceFile, fileId);
        }

        if (isFileExistOnS3Disk)
            return;

        await faTo.S3FileHelper.UploadFileToS3BySizeAsync(sourceFile, destFile).ConfigureAwait(false);
    }

    public static async Task<bool> IsSameFileWithS3Async(FileArchiveS3Writable s3Fa, FileArchiveWritable fa,
        string s3FilePath, string fileSystemFilePath, System.Guid fileId)
    {
        string tempStorageTo = null;
        bool isFilesAreEqual;
        try
        {
            // The temporary copy is named after the file id inside the S3 archive's temp folder.
            // The finally block removes it whether or not the download or the hashing fails.
            tempStorageTo = Path.Combine(s3Fa.TempFolder, fileId.ToString());
            await s3Fa.S3FileHelper.DownloadFileAsync(s3FilePath, tempStorageTo);
            isFilesAreEqual = FileHelper.ComputeMd5(fileSystemFilePath).Equals(FileHelper.ComputeMd5(tempStorageTo));
        }
        finally
        {
            if (!string.IsNullOrWhiteSpace(tempStorageTo) && File.Exists(tempStorageTo))
                File.Delete(tempStorageTo);
        }

        // There is no false result: unequal content always throws, and callers treat true as
        // "already copied".
        if (isFilesAreEqual)
            return true;
        else
            throw new FileConflictException(
                $"The different file with the same name {s3FilePath} already exist on disk. Please delete it manually.");
    }
}
