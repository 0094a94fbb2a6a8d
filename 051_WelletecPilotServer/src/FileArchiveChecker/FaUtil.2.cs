/*
 * Helpers that list or count the files actually stored in file archives. They dispatch on whether
 * an archive is S3-backed or on the local file system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core.FileArchive;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public static class FaUtil
    {
        public static async Task<long> CountOverFileArchiveOnDiskAsync(this IFileArchivesContainer faContainer)
        {
            long count = 0;
            foreach (var archive in faContainer.Archives)
            {
                // Each archive is listed in full and then counted, so two archives holding 3 and 5
                // files give 8. Any other archive type makes EnumerateFileArchiveAsync throw.
                count += (await EnumerateFileArchiveAsync(archive)).Count();
            }
            return count;
        }

        public static async Task<IEnumerable<string>> EnumerateFileArchiveAsync(IWritableFileArchive fileArchive)
        {
            switch (fileArchive)
            {
                case FileArchiveS3Writable _:
                    return await ((FileArchiveS3Writable)fileArchive).S3FileHelper
                        .GetFilesListAsync(fileArchive.RootFolder, null);
                case FileArchiveWritable _:
                    return Welletec.Pilot.Core.DirectoryHelper.EnumerateFileArchive(fileArchive.RootFolder);
            }

            throw new ArgumentOutOfRangeException(nameof(fileArchive));
        }
    }
}
