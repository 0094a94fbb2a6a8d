/*
 * Copies a file between two S3 archives at the same URL with a CopyObject request, so the content
 * is copied by the S3 service without passing through this server. The static existence check,
 * also used by the different-URL strategy, downloads both objects to temp files and compares their
 * MD5 hashes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.FileArchive;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy
{
    internal class S3ToS3Strategy : IArchiveCopyStrategy
    {
        public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
        {
            if (from is FileArchiveS3Writable faFrom)
            {
                if (to is FileArchiveS3Writable faTo)
                {
                    // Equal URLs select this strategy and unequal ones select
                    // S3ToDifferentS3Strategy, so exactly one of the two matches any pair of S3
                    // archives.
                    return faFrom.Url == faTo.Url;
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

            if (await IsFileAlreadyExistAsync(faFrom, faTo, sourceFile, destFile, fileId))
            {
                return;
            }

            // The request goes through the source archive's client and names both buckets.
            await faFrom.S3Client.CopyObjectAsync(new CopyObjectRequest()

            {
                SourceBucket = faFrom.BucketName,
                DestinationBucket = faTo.BucketName,
                SourceKey = sourceFile,
                DestinationKey = destFile
            });

        }

        /// <summary>
        /// Returns false when the destination has no object, and true when both copies hash the
        /// same. Otherwise it throws FileConflictException.
        /// </summary>
        public static async Task<bool> IsFileAlreadyExistAsync(FileArchiveS3Writable faFrom, FileArchiveS3Writable faTo, string sourceFile, string destFile, Guid fileId)
        {
            if (await faTo.S3FileHelper.IsFileExistAsync(destFile).ConfigureAwait(false))
            {
                string tempStorageTo = null;
                string tempStorageFrom = null;

                try
                {
                    tempStorageTo = Path.Combine(faTo.TempFolder, fileId.ToString());
                    await faTo.S3FileHelper.DownloadFileAsync(destFile, tempStorageTo);

                    // The .from suffix keeps the source download from colliding with the
                    // destination download when both archives share a temp folder.
                    tempStorageFrom = Path.Combine(faFrom.TempFolder, fileId.ToString() + ".from");
                    await faFrom.S3FileHelper.DownloadFileAsync(sourceFile, tempStorageFrom);

                    if (FileHelper.ComputeMd5(tempStorageTo).Equals(FileHelper.ComputeMd5(tempStorageFrom)))
                    {
                        return true;
                    }
                }
                finally
                {
                    // Each temp path is deleted only if it was assigned and the file exists. This
                    // lets cleanup work even when the first download failed before the second path
                    // was set.
                    if (!string.IsNullOrWhiteSpace(tempStorageTo) && File.Exists(tempStorageTo))
                    {
                        File.Delete(tempStorageTo);
                    }

                    if (!string.IsNullOrWhiteSpace(tempStorageFrom) && File.Exists(tempStorageFrom))
                    {
                        File.Delete(tempStorageFrom);
                    }
                }

                throw new FileConflictException($"The different file with the same name {destFile} already exist on disk. Please delete it manually.");
            }

            return false;
        }
    }
}
