using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.BimServer.Process.Data
{
    /// <summary>
    /// Uploads the new file bodies of a changeset that this server made (the model databases, the
    /// search indexes) from its file storage to the server's file archive, in chunks. A body the
    /// storage does not hold is already on the server and is skipped. An upload broken off
    /// earlier goes on from the position the archive reports.
    /// </summary>
    internal class ChangesetUploader : IChangesetUploader
    {
        private const int CHUNK_SIZE = 1024 * 1024;

        private readonly IFileArchiveApi _fileArchiveApi;
        private readonly IFileStorage _fileStorage;
        private readonly ILog _logger;

        public ChangesetUploader(IFileArchiveApi fileArchiveApi, IFileStorage fileStorage, ILog logger)
        {
            _fileArchiveApi = fileArchiveApi;
            _fileStorage = fileStorage;
            _logger = logger;
        }

        public void Upload(DChangesetData changeset)
        {
            foreach (var fileId in changeset.Changes.SelectMany(x => x.GetNewFileIds()).Distinct())
            {
                Stream stream;
                try
                {
                    stream = _fileStorage.Open(fileId);
                }
                catch (FileNotFoundException)
                {
                    continue;
                }

                using (stream)
                {
                    UploadFile(fileId, stream);
                }
            }
        }

        private void UploadFile(Guid fileId, Stream stream)
        {
            var length = stream.Length;
            var position = _fileArchiveApi.GetFilePosition(fileId);
            if (position < 0 || position > length)
                position = 0;
            _logger.Debug($"Uploading file {fileId}: {length} bytes from {position}");

            var buffer = new byte[CHUNK_SIZE];
            do
            {
                stream.Position = position;
                var count = (int)Math.Min(CHUNK_SIZE, length - position);
                var read = 0;
                while (read < count)
                {
                    var n = stream.Read(buffer, read, count - read);
                    if (n == 0)
                        throw new EndOfStreamException($"File {fileId} ended at {position + read} of {length} bytes");
                    read += n;
                }

                var chunk = read == buffer.Length ? buffer : buffer.Take(read).ToArray();
                var isLast = position + read >= length;
                _fileArchiveApi.PutFileChunk(fileId, chunk, position, isLast);
                position += read;
            }
            while (position < length);
        }
    }
}
