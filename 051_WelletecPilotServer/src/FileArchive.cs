/*
 * Stores the files of one archive on disk under RootFolder. Uploads arrive as chunks written at
 * given offsets into a file named by the file id in a "temp" subfolder. PutFileInArchiveAsync then
 * checks that file's size and moves it to the path DirectoryHelper gives for the id. Reads,
 * existence checks and deletes all use that final path, while GetFilePositionAsync reports how far
 * an upload in temp has got so a sender can resume.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class FileArchive : IFileArchiveAsync
    {
        private readonly string _tempFolder;
        /// <summary>
        /// Creates the temp folder up front so chunk writes can assume it exists; CreateDirectory
        /// does nothing when the folder is already there.
        /// </summary>
        public FileArchive(string folder, Guid id, bool checkMd5 = true)
        {
            RootFolder = folder;
            Id = id;
            _tempFolder = Path.Combine(folder, "temp");
            Directory.CreateDirectory(_tempFolder);
        }

        public string RootFolder { get;  }

        public Guid Id { get;  }

        /// <summary>
        /// Answers for this archive only: (true, this archive's Id) when the file is stored here,
        /// otherwise (false, Guid.Empty).
        /// </summary>
        public Task<(bool, Guid)> ExistsAsync(Guid id)
        {
            var exists = File.Exists(DirectoryHelper.GetFileArchivePath(id, RootFolder));
            return Task.FromResult((exists, exists ? Id : Guid.Empty));
        }

        public bool IsTemp(Guid id) => false;

        /// <summary>
        /// Each chunk reopens the temp file, seeks to pos and writes the whole buffer. Chunks may
        /// therefore arrive in any order, a repeated chunk overwrites the same bytes, and seeking
        /// past the end extends the file.
        /// </summary>
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            var filePath = Path.Combine(_tempFolder, id.ToString());
            using (var fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
            {
                fs.Seek(pos, SeekOrigin.Begin);
                await fs.WriteAsync(buffer, 0, buffer.Length);
            }
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            await PutFileChunkAsync(id, buffer, pos);
        }

        public Task<Guid> PutFileInArchiveAsync(DFileBody fileBody)
        {
            var sourceFilename = Path.Combine(_tempFolder, fileBody.Id.ToString());
            try
            {
                var destFilename = DirectoryHelper.GetFileArchivePath(fileBody.Id, RootFolder);
                // If the file is already stored, the stored copy is size-checked and the temp
                // upload is discarded. Otherwise the temp file itself must match body.Size before
                // it is moved.
                CheckFile(File.Exists(destFilename) ? destFilename : sourceFilename, fileBody);
                Directory.CreateDirectory(Path.GetDirectoryName(destFilename));
                if (!File.Exists(destFilename))
                    File.Move(sourceFilename, destFilename);
            }
            finally
            {
                // Runs on success and failure alike. After a move the temp path is already gone;
                // after a failed size check the partial upload is removed, so the sender restarts
                // from position 0.
                File.Delete(sourceFilename);
            }
            return Task.FromResult(Id);
        }

        private void CheckFile(string filePath, DFileBody body)
        {
            var fileLength = new FileInfo(filePath).Length;
            if (fileLength != body.Size)
                throw new PilotServerException("The final file is not equal to the source file");
        }

        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            var filePath = DirectoryHelper.GetFileArchivePath(id, RootFolder);
            FileStream stream;
            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (FileNotFoundException)
            {
                throw new PilotServerNotFoundException($"File {id} is not found in the file archive.");
            }
            catch (DirectoryNotFoundException)
            {
                throw new PilotServerNotFoundException($"File {id} is not found in the file archive.");
            }

            using (var fs = stream)
            {
                if (count < 0)
                    throw new ArgumentOutOfRangeException(nameof(count));
                fs.Seek(pos, SeekOrigin.Begin);
                // Clamps the read to the bytes left after pos. For a 100-byte file, pos 90 with
                // count 50 gives 10 bytes, and pos 120 gives max(0, -20) = 0, an empty array.
                var toRead = (int)Math.Min(count, Math.Max(0L, fs.Length - pos));
                var buffer = new byte[toRead];
                var bytesRead = await fs.ReadAsync(buffer, 0, toRead);
                // ReadAsync may return fewer bytes than asked, so the result is cut down to what
                // was actually read.
                if (bytesRead != toRead)
                {
                    var trimmedBuffer = new byte[bytesRead];
                    Array.Copy(buffer, trimmedBuffer, bytesRead);
                    return trimmedBuffer;
                }
                return buffer;
            }
        }

        public Task<long> GetFilePositionAsync(Guid id)
        {
            var filePath = Path.Combine(_tempFolder, id.ToString());
            try
            {
                // No temp file means nothing has been uploaded yet, so the upload starts at 0;
                // otherwise the file's length is the next position to send.
                if (!File.Exists(filePath)) return Task.FromResult(0L);
                return Task.FromResult(new FileInfo(filePath).Length);
            }
            catch (FileNotFoundException)
            {
                return Task.FromResult(0L);
            }
        }

        public Task DeleteFileFromArchiveAsync(Guid id)
        {
            var fileName = DirectoryHelper.GetFileArchivePath(id, RootFolder);
            if (File.Exists(fileName))
                DeleteFileFromArchiveCore(fileName);
            return Task.CompletedTask;
        }


        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess)
        {
            var destinationFilename = DirectoryHelper.GetFileArchivePath(id, RootFolder);
            return await Task.FromResult(File.OpenRead(destinationFilename));
        }

        public void Dispose()
        {
        }

        private static void DeleteFileFromArchiveCore(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch
            {
                FileUtils.SafeDelete(fileName);
            }
        }
    }
}
