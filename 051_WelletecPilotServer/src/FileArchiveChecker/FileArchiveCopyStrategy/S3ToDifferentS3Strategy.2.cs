/*
 * Copies a file between S3 archives at different URLs. It downloads the object to the destination
 * archive's temp folder, uploads it from there, then deletes the temp copy. This differs from the
 * same-URL strategy, which issues an object copy through a single client.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.FileArchive;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy
{
    internal class S3ToDifferentS3Strategy : IArchiveCopyStrategy
    {
        public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
        {
            if (from is FileArchiveS3Writable faFrom)
            {
                if (to is FileArchiveS3Writable faTo)
                {
                    return faFrom.Url != faTo.Url;
                }
            }

            return false;
        }

        public async Task CopyAsync(Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
        {
            var faFrom = (FileArchiveS3Writable)from;
            var faTo = (FileArchiveS3Writable)to;


            var sourceFile = DirectoryHelper.GetFileArchivePathS3(fileId, faFrom.RootFolder);
            var destFile = DirectoryHelper.GetFileArchivePathS3(fileId, faTo.RootFolder);

            // Returns early when an identical object is already at the destination. A differing
            // object makes the helper throw FileConflictException.
            if (await S3ToS3Strategy.IsFileAlreadyExistAsync(faFrom, faTo, sourceFile, destFile, fileId))
            {
                return;
            }

            // This is the same temp path the existence check uses for its destination download,
            // and that check deletes its copy before returning.
            var tempStorage = Path.Combine(faTo.TempFolder, fileId.ToString());
            await faFrom.S3FileHelper.DownloadFileAsync(sourceFile, tempStorage);

            await faTo.S3FileHelper.UploadFileToS3BySizeAsync(tempStorage, destFile);
            File.Delete(tempStorage);
        }
    }
}
