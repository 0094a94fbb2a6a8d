/*
 * Extension helpers that count the stored files of every archive in a container. Each archive is
 * listed through S3 or the local file system, according to its concrete type.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public static class FaUtil
    {
        public static async Task<long> CountOverFileArchiveOnDiskAsync(this IFileArchivesContainer faContainer)
        {
            long totalCount = 0;
            foreach (var fileArchive in faContainer.Archives)
            {
                // Archives are listed one after another and their entry counts summed; a container
                // with no archives yields 0.
                totalCount += (await EnumerateFileArchiveAsync(fileArchive)).Count();
            }
            return totalCount;
        }

        public static async Task<IEnumerable<string>> EnumerateFileArchiveAsync(IWritableFileArchive fileArchive)
        {
            // The S3 case is tested first; an archive of any other type raises
            // ArgumentOutOfRangeException.
            switch (fileArchive)
            {
                case FileArchiveS3Writable s3Writable:
                    return await s3Writable.S3FileHelper.GetFilesListAsync(fileArchive.RootFolder);
                case FileArchiveWritable fileArchiveWritable:
                    return DirectoryHelper.EnumerateFileArchive(fileArchive.RootFolder);
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileArchive));
            }
        }
    }
}
