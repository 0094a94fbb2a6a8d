using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Uploads the bodies of the files a changeset adds from the local file storage to the server's
    /// file archive, chunk by chunk, then hands the changeset to the remote storage. A file the
    /// local storage does not hold is taken to be on the server already. Files of at least
    /// resumeFromSize bytes continue from the position the server already holds; smaller ones are
    /// sent from the start.
    /// </summary>
    class ChangesetUploader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ChangesetUploader));

        private readonly IFileStorage _fileStorage;
        private readonly IFileArchiveApi _fileArchiveApi;
        private readonly IRemoteStorage _remoteStorage;
        private readonly INChangesetData _changeset;
        private readonly IUploadProgressListener _progressListener;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly long _resumeFromSize;

        public ChangesetUploader(IFileStorage fileStorage, IFileArchiveApi fileArchiveApi, IRemoteStorage remoteStorage, INChangesetData changeset,
            IUploadProgressListener progressListener, IChunkSizeStrategy chunkSizeStrategy, long resumeFromSize)
        {
            _fileStorage = fileStorage ?? throw new ArgumentNullException(nameof(fileStorage));
            _fileArchiveApi = fileArchiveApi ?? throw new ArgumentNullException(nameof(fileArchiveApi));
            _remoteStorage = remoteStorage ?? throw new ArgumentNullException(nameof(remoteStorage));
            _changeset = changeset ?? throw new ArgumentNullException(nameof(changeset));
            _progressListener = progressListener;
            _chunkSizeStrategy = chunkSizeStrategy ?? throw new ArgumentNullException(nameof(chunkSizeStrategy));
            _resumeFromSize = resumeFromSize;
        }

        public void Upload()
        {
            foreach (var file in GetNewFiles())
                UploadFile(file);

            _remoteStorage.SaveChanges(_changeset);
        }

        private IEnumerable<INFile> GetNewFiles()
        {
            var seen = new HashSet<Guid>();
            return _changeset.Changes.SelectMany(change => change.GetChangedFiles()).Where(file => seen.Add(file.Id)).ToList();
        }

        private void UploadFile(INFile file)
        {
            if (!_fileStorage.Exists(file.Id))
                return;

            var size = file.Size;
            var position = size >= _resumeFromSize ? _fileArchiveApi.GetFilePosition(file.Id) : 0;
            if (position > 0)
                _progressListener?.OnUploaded(_changeset.Identity, Math.Min(position, size));

            using (var stream = _fileStorage.Open(file.Id))
            {
                // An empty file still gets one (empty, last) chunk, so the archive holds it.
                do
                {
                    var chunkSize = (int)Math.Min(Math.Max(_chunkSizeStrategy.GetUploadChunkSize(), 1), size - position);
                    var buffer = new byte[Math.Max(chunkSize, 0)];
                    stream.Position = position;
                    var read = 0;
                    while (read < buffer.Length)
                    {
                        var n = stream.Read(buffer, read, buffer.Length - read);
                        if (n == 0)
                            throw new InvalidOperationException($"The local copy of file {file.Id} ends at {position + read} of {size} bytes");
                        read += n;
                    }

                    var isLast = position + buffer.Length >= size;
                    _fileArchiveApi.PutFileChunk(file.Id, buffer, position, isLast);
                    position += buffer.Length;
                    _progressListener?.OnUploaded(_changeset.Identity, buffer.Length);
                } while (position < size);
            }
            Logger.DebugFormat("File {0} uploaded ({1} bytes)", file.Id, size);
        }
    }
}
