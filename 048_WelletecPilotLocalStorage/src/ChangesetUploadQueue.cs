/*
 * Specializes the generic upload queue for changeset data. Each queued changeset is handed to a
 * fresh ChangesetUploader built from the injected file storage, archive API, remote storage, chunk
 * size strategy and progress listener. Enqueuing notifies the progress listener. Removal and
 * cleanup take no action here.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetUploadQueue : UploadQueue<INChangesetData>, IChangesetUploadQueue
    {
        private readonly IFileStorage _fileStorage;
        private readonly IFileArchiveApi _fileArchiveApi;
        private readonly IRemoteStorage _remoteStorage;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly IUploadProgressListener _uploadProgressListener;

        public ChangesetUploadQueue(IFileStorage fileStorage, 
            IFileArchiveApi fileArchiveApi,
            IRemoteStorage remoteStorage, IExceptionListener exceptionListener, IChunkSizeStrategy chunkSizeStrategy,
            IUploadProgressListener uploadProgressListener) : base(exceptionListener)
        {
            if (fileStorage == null)
                throw new ArgumentNullException(nameof(fileStorage));
            if (fileArchiveApi == null)
                throw new ArgumentNullException(nameof(fileArchiveApi));
            if (remoteStorage == null)
                throw new ArgumentNullException(nameof(remoteStorage));
            if (exceptionListener == null)
                throw new ArgumentNullException(nameof(exceptionListener));
            if (uploadProgressListener == null)
                throw new ArgumentNullException(nameof(uploadProgressListener));

            _fileStorage = fileStorage;
            _fileArchiveApi = fileArchiveApi;
            _remoteStorage = remoteStorage;
            _chunkSizeStrategy = chunkSizeStrategy;
            _uploadProgressListener = uploadProgressListener;
        }

        /// <summary>
        /// A new uploader per changeset means no upload state is carried from one changeset to the
        /// next inside this class. The last argument is a fixed constant passed to every uploader.
        /// </summary>
        protected override void UploadCore(INChangesetData changeset)
        {
            var uploader = new ChangesetUploader(_fileStorage, _fileArchiveApi, _remoteStorage, changeset, _uploadProgressListener,
                _chunkSizeStrategy, 52428800L);
            uploader.Upload();
        }

        protected override void OnEnqueued(INChangesetData changeset)
        {
            _uploadProgressListener.OnChangesetAdded(changeset);
        }

        protected override void OnRemoved(INChangesetData changeset)
        {
            
        }

        protected override void OnCleanUp()
        {
        }
    }
}
