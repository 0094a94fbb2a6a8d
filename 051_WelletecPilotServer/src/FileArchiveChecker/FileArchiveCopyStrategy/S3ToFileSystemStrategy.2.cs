/*
 * Downloads one archived file from an S3 archive into a local archive. It reuses the shared MD5
 * check to skip an identical existing file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.FileArchive;
using Welletec.Pilot.Server.FileArchiveChecker.Exceptions;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy
{
    internal class S3ToFileSystemStrategy : IArchiveCopyStrategy
    {
        public bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to)
        {
            return from is FileArchiveS3Writable && to is FileArchiveWritable;
        }

        public async Task CopyAsync(Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to)
        {
            var faFrom = (FileArchiveS3Writable)from;
            var faTo = (FileArchiveWritable)to;


            var sourceFile = DirectoryHelper.GetFileArchivePathS3(fileId, faFrom.RootFolder);
            var destFile = DirectoryHelper.GetFileArchivePath(fileId, faTo.RootFolder);

            if (File.Exists(destFile))
            {
                // When a local file exists, the helper hashes a temp download of the S3 object. A
                // mismatch throws FileConflictException, so the download below runs only when no
                // local file is present.
                if (await FileSystemToS3Strategy.IsSameFileWithS3Async(faFrom, faTo, sourceFile, destFile, fileId))
                {
                    return;
                }
            }

            // Creates the nested folder derived from the file id before downloading into it.
            Directory.CreateDirectory(Path.GetDirectoryName(destFile));
            await faFrom.S3FileHelper.DownloadFileAsync(sourceFile, destFile);

        }
    }
}
