/*
 * Batches repository changes into transactions. Each apply opens a transaction if none is open.
 * The transaction is committed once changes have paused for more than 200 ms, or early when its
 * changeset grows past 1000 entries. A timer checks for that pause every 200 ms and posts the
 * commit onto the prioritized queue rather than committing on the timer thread. Dispose forces a
 * final commit before stopping the timer.
 */
using System;
using System.Threading;
using Welletec.Pilot.Client.Data;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.Client
{
    internal class VDriveProjectionsRepository : ProjectionsRepository, IVDriveProjectionsRepository
    {
        private const int MAX_TRANSACTION_CHANGES = 1000;
        private static readonly TimeSpan CommitTransactionTimeout = TimeSpan.FromMilliseconds(200);
        private readonly IPrioritizedQueue _queue;
        private readonly Timer _transactionTimer;
        private DateTime _lastApplyTimestamp;

        public VDriveProjectionsRepository(IDataProvider dataProvider,
            ISyncStateProvider syncStateProvider,
            IExtensionsService extensionsService,
            IMessagesProvider messagesProvider,
            Services.ChangeProcessorService.IChangeProcessorService changeProcessorService,
            IPrioritizedQueue queue) 
            : base(dataProvider, syncStateProvider, extensionsService, messagesProvider, changeProcessorService)
        {
            _queue = queue;
            _transactionTimer = new Timer(OnTransactionTimerTick, null, CommitTransactionTimeout, CommitTransactionTimeout);
            MountedItems = new MountedSettingsProvider(new SettingsProvider(this));
            Workfolders = new WorkfoldersProvider(new SettingsProvider(this));
        }

        public IGuidListSettings MountedItems { get; }
        public IGuidListSettings Workfolders { get; }
        protected override void BeforeApply()
        {
            base.BeforeApply();

            // The size check runs before a transaction is opened, so an oversized changeset is
            // committed at once without waiting for a pause in changes.
            if (_transactionChangeset != null && _transactionChangeset.Count > MAX_TRANSACTION_CHANGES)
            {
                CommitTransaction(true);
            }

            if (_transactionChangeset == null)
            {
                BeginApplyChangesTransaction();
            }

            // The quiet period checked by IsReadyToCommitTransaction is measured from this
            // timestamp, so every apply restarts it.
            _lastApplyTimestamp = DateTime.UtcNow;
        }

        private void OnTransactionTimerTick(object state)
        {
            if (IsReadyToCommitTransaction())
            {
                _queue.BeginInvoke(() => CommitTransaction(false), Priorities.VDriveTransaction);
            }
        }

        private void CommitTransaction(bool force)
        {
            // The non-forced path re-checks readiness because an apply may have run between the
            // timer tick and this queued call.
            if (force || IsReadyToCommitTransaction())
            {
                EndApplyChangesTransaction();
            }
        }

        private bool IsReadyToCommitTransaction()
        {
            // The comparison is strict: with the last apply at 0 ms, a check at exactly 200 ms
            // does not commit.
            return _transactionChangeset != null && DateTime.UtcNow - _lastApplyTimestamp > CommitTransactionTimeout;
        }

        public void Dispose()
        {
            // Commits any pending changes even if they have not paused yet, and does so before the
            // timer is disposed.
            CommitTransaction(true);
            _transactionTimer?.Dispose();
        }
    }
}
