using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Stores files that server-side modifications (automation, scripts) create: the content
    /// written to the provider is copied into the database's file archive in chunks, the last
    /// chunk marked as the end of the file.
    /// </summary>
    internal class FileStorageHandler : IFileStorageHandler
    {
        private const int CHUNK_SIZE = 1024 * 1024;

        private readonly IFileArchiveAsync _fileArchive;

        public FileStorageHandler(IFileArchiveAsync fileArchive)
        {
            _fileArchive = fileArchive ?? throw new ArgumentNullException(nameof(fileArchive));
        }

        public async Task PutFile(INFile file, IFileStorageProvider fileStorageProvider)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            if (fileStorageProvider == null)
                throw new ArgumentNullException(nameof(fileStorageProvider));

            using (var stream = fileStorageProvider.Open(file.Id))
            {
                if (stream.CanSeek)
                    stream.Position = 0;

                long pos = 0;
                var buffer = new byte[CHUNK_SIZE];
                while (true)
                {
                    var read = await ReadChunkAsync(stream, buffer);
                    var isLast = read < buffer.Length || pos + read >= file.Size;
                    var chunk = read == buffer.Length ? buffer : buffer.AsSpan(0, read).ToArray();
                    await _fileArchive.PutFileChunkAsync(file.Id, chunk, pos, isLast);
                    pos += read;
                    if (isLast)
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the buffer unless the stream ends first; returns the number of bytes read.
        /// </summary>
        private static async Task<int> ReadChunkAsync(Stream stream, byte[] buffer)
        {
            var total = 0;
            while (total < buffer.Length)
            {
                var read = await stream.ReadAsync(buffer, total, buffer.Length - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }
    }
}
