/*
 * Copies one file between S3 archives at different URLs by downloading it into the destination's
 * temp folder and uploading it from there.
 */
using Welletec.Pilot.Core;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

internal class S3ToDifferentS3Strategy : IArchiveCopyStrategy
{
    public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
    {
        return from is FileArchiveS3Writable from1 && to is FileArchiveS3Writable to1 && from1.Url != to1.Url;
    }

    public async Task CopyAsync(System.Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
    {
        var faFrom = (FileArchiveS3Writable)from;
        var faTo = (FileArchiveS3Writable)to;

        var sourceFile = DirectoryHelper.GetFileArchivePathS3(fileId, faFrom.RootFolder);
        var destFile = DirectoryHelper.GetFileArchivePathS3(fileId, faTo.RootFolder);

        // Returns when an identical object is already present at the destination; a different one
        // throws from the shared check.
        if (await S3ToS3Strategy.IsFileAlreadyExistAsync(faFrom, faTo, sourceFile, destFile, fileId))
            return;

        var tempStorageTo = Path.Combine(faTo.TempFolder, fileId.ToString());

        await faFrom.S3FileHelper.DownloadFileAsync(sourceFile, tempStorageTo);
        await faTo.S3FileHelper.UploadFileToS3BySizeAsync(tempStorageTo, destFile);

        // The temp file is named after the file id and is removed once the upload has completed.
        File.Delete(tempStorageTo);
    }
}
