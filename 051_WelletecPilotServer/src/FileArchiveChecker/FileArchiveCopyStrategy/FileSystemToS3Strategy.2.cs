/*
 * Uploads one archived file from a local archive to an S3 archive, skipping the upload when an
 * identical object already exists. The static comparison helper is shared with the
 * S3-to-file-system strategy. It decides sameness by downloading the S3 object to a temp file and
 * comparing MD5 hashes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.FileArchive;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy
{
    internal class FileSystemToS3Strategy : IArchiveCopyStrategy
    {
        public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
        {
            return from is FileArchiveWritable && to is FileArchiveS3Writable;
        }

        public async Task CopyAsync(Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
        {
            var faFrom = (FileArchiveWritable)from;
            var faTo = (FileArchiveS3Writable)to;
            
            var sourceFile = DirectoryHelper.GetFileArchivePath(fileId, faFrom.RootFolder);
            var destFile = DirectoryHelper.GetFileArchivePathS3(fileId, faTo.RootFolder);

            if (await faTo.S3FileHelper.IsFileExistAsync(destFile).ConfigureAwait(false))
            {
                // If the existing object differs, IsSameFileWithS3Async throws instead of
                // returning false. The upload below therefore runs only when no object exists yet
                // or the contents already match.
                if (await IsSameFileWithS3Async(faTo, faFrom, destFile, sourceFile, fileId))
                {
                    return;
                }
            }

            await faTo.S3FileHelper.UploadFileToS3BySizeAsync(sourceFile, destFile).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true or throws FileConflictException; it never returns false. The temp copy is
        /// named after the file id in the S3 archive's temp folder, and the finally block removes
        /// it on every path.
        /// </summary>
        public static async Task<bool> IsSameFileWithS3Async(FileArchiveS3Writable s3Fa, FileArchiveWritable fa, string s3FilePath, 
            string fileSystemFilePath, Guid fileId)
        {
            string tempStorage = null;

            try
            {
                tempStorage = Path.Combine(s3Fa.TempFolder, fileId.ToString());
                await s3Fa.S3FileHelper.DownloadFileAsync(s3FilePath, tempStorage);

                if (FileHelper.ComputeMd5(fileSystemFilePath).Equals(FileHelper.ComputeMd5(tempStorage)))
                {
                    return true;
                }
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(tempStorage) && File.Exists(tempStorage))
                {
                    File.Delete(tempStorage);
                }
            }

            throw new FileConflictException($"The different file with the same name {s3FilePath} already exist on disk. Please delete it manually.");
        }
    }
}
