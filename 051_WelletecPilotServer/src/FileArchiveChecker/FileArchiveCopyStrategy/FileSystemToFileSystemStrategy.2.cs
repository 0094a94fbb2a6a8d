/*
 * Copies one archived file between two local file-system archives. Both paths are derived from the
 * file id and each archive's root folder.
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

            var sourceFile = DirectoryHelper.GetFileArchivePath(fileId, faFrom.RootFolder);
            var destFile = DirectoryHelper.GetFileArchivePath(fileId, faTo.RootFolder);

            // An existing destination is accepted only if its MD5 matches the source, which makes
            // a repeated copy a no-op. Differing contents raise FileConflictException and leave
            // the destination as it is.
            if (File.Exists(destFile))
            {
                if (FileHelper.ComputeMd5(sourceFile).Equals(FileHelper.ComputeMd5(destFile)))
                {
                    return Task.CompletedTask;
                }
                else
                {
                    throw new FileConflictException(
                        $"The different file with the same name {destFile} already exist on disk. Please delete it manually.");
                }
            }

            // The nested folder for the file may not exist yet, and CreateDirectory does nothing
            // if it does. File.Copy here does not overwrite.
            Directory.CreateDirectory(Path.GetDirectoryName(destFile));
            File.Copy(sourceFile, destFile);

            return Task.CompletedTask;
        }
    }
}
