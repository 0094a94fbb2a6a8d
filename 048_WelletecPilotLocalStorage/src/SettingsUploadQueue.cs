/*
 * Uploads queued settings changes to remote storage on the base UploadQueue's background thread.
 * It keeps no bookkeeping of its own, so the enqueue, remove and clean-up hooks do nothing.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    class SettingsUploadQueue : UploadQueue<INSettingsChange>, ISettingsUploadQueue
    {
        readonly IRemoteStorage _remoteStorage;

        public SettingsUploadQueue(IRemoteStorage remoteStorage, IExceptionListener exceptionListener)
            : base(exceptionListener)
        {
            if (remoteStorage == null) throw new ArgumentNullException("remoteStorage");
            _remoteStorage = remoteStorage;
        }

        /// <summary>
        /// Exceptions thrown here are handled by the base Upload. A change is retried after a pause
        /// when reconnecting could help; otherwise it is dropped and reported.
        /// </summary>
        protected override void UploadCore(INSettingsChange change)
        {
            _remoteStorage.ChangeSettings(change);
        }

        protected override void OnEnqueued(INSettingsChange change)
        {
            //do nothing
        }

        protected override void OnRemoved(INSettingsChange change)
        {
            //do nothing
        }

        protected override void OnCleanUp()
        {
            //do nothing
        }
    }
}
