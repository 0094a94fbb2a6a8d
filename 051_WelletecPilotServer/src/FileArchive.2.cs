/*
 * Stores one archive's files under a root folder and takes uploads in chunks into a "temp"
 * subfolder named by file id. Chunks are written at their offsets into the temp file, and its
 * length is the resume position for the next chunk. PutFileInArchiveAsync then checks the size and
 * moves the temp file to its final path. Reads and deletes work on the final path from
 * DirectoryHelper.GetFileArchivePath.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class FileArchive : IFileArchiveAsync, IDisposable
    {
        private readonly string _tempFolder;

        public FileArchive(string folder, Guid id, bool checkMd5 = true)
        {
            RootFolder = folder;
            Id = id;
            _tempFolder = Path.Combine(folder, "temp");
            // Creates the temp folder up front so chunk writes never fail for lack of a directory.
            Directory.CreateDirectory(_tempFolder);
        }

        public string RootFolder { get; }

        public Guid Id { get; }

        /// <summary>
        /// Returns this archive's Id when the file is present and Guid.Empty when it is not, so
        /// callers can tell which archive holds it.
        /// </summary>
        public Task<(bool, Guid)> ExistsAsync(Guid id)
        {
            var result = File.Exists(DirectoryHelper.GetFileArchivePath(id, RootFolder));
            return Task.FromResult((result, result ? Id : Guid.Empty));
        }

        public bool IsTemp(Guid id) => false;

        /// <summary>
        /// Each call opens, seeks, writes and closes. Writing at pos 4 after a 4-byte chunk at 0
        /// grows the file to 8 bytes, and a pos past the end extends the file.
        /// </summary>
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            var tempFile = Path.Combine(_tempFolder, id.ToString());
            using (var fs = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
            {
                fs.Seek(pos, SeekOrigin.Begin);
                await fs.WriteAsync(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// The isLast flag does not change behaviour; the chunk is written the same way as in the
        /// three-argument overload.
        /// </summary>
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            await PutFileChunkAsync(id, buffer, pos);
        }

        public Task<Guid> PutFileInArchiveAsync(DFileBody fileBody)
        {
            string sourcePath = Path.Combine(_tempFolder, fileBody.Id.ToString());
            try
            {
                var path = DirectoryHelper.GetFileArchivePath(fileBody.Id, RootFolder);
                // When the file is already in the archive, its size is checked instead of the
                // upload's, and no move happens.
                var file = File.Exists(path) ? path : sourcePath;
                CheckFile(file, fileBody);

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Moves only when the target is absent; the finally still deletes the temp file,
                // so a failed check or move discards the upload.
                if (file == sourcePath)
                {
                    File.Move(sourcePath, path);
                }
            }
            finally
            {
                File.Delete(sourcePath);
            }
            return Task.FromResult(Id);
        }

        /// <summary>
        /// Compares only the length with body.Size. A 900-byte temp file against a size of 1000
        /// throws, and the caller's finally then deletes the temp file.
        /// </summary>
        private void CheckFile(string filePath, DFileBody body)
        {
            if (new FileInfo(filePath).Length != body.Size)
            {
                throw new PilotServerException("The final file is not equal to the source file");
            }
        }

        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            var path = DirectoryHelper.GetFileArchivePath(id, RootFolder);

            byte[] buffer;
            int read;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Seek(pos, SeekOrigin.Begin);
                // Clamps the read to the bytes left. With a 10-byte file, pos 8 and count 5, size
                // is 2; a pos past the end gives size 0 and an empty array.
                var available = Math.Max(0L, fs.Length - fs.Position);
                var size = (int)Math.Min(count, available);
                buffer = new byte[size];
                read = await fs.ReadAsync(buffer, 0, size);
            }

            // ReadAsync may return fewer bytes than asked, so the result is trimmed to the count
            // actually read.
            if (read != buffer.Length)
            {
                var result = new byte[read];
                Array.Copy(buffer, result, read);

                return result;
            }

            return buffer;
        }

        /// <summary>
        /// A missing temp file means the upload starts at 0. The catch covers a file removed
        /// between the Exists check and reading its length.
        /// </summary>
        public Task<long> GetFilePositionAsync(Guid id)
        {
            var tempFile = Path.Combine(_tempFolder, id.ToString());

            try
            {
                if (!File.Exists(tempFile))
                {
                    return Task.FromResult(0L);
                }

                return Task.FromResult(new FileInfo(tempFile).Length);
            }
            catch (FileNotFoundException)
            {
                return Task.FromResult(0L);
            }
        }

        public Task DeleteFileFromArchiveAsync(Guid id)
        {
            var path = DirectoryHelper.GetFileArchivePath(id, RootFolder);
            if (File.Exists(path))
            {
                DeleteFileFromArchiveCore(path);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; a missing file throws when it
        /// is opened.
        /// </summary>
        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess) => await Task.FromResult(File.OpenRead(DirectoryHelper.GetFileArchivePath(id, RootFolder)));

        public void Dispose()
        { }

        /// <summary>
        /// Any exception from File.Delete is handed to FileUtils.SafeDelete, which then handles the
        /// path.
        /// </summary>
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
