/*
 * Groups applied changes into long-running transactions on top of ProjectionsRepository.
 * BeforeApply opens a transaction when none is open and records the time of the apply. A 200 ms
 * timer queues a commit once the transaction has gone idle longer than that. Oversized batches are
 * committed at once, and Dispose flushes the last batch.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.Settings;
using System;
using System.Threading;

namespace Welletec.Pilot.VirtualFileSystem
{
    class VDriveProjectionsRepository : ProjectionsRepository.ProjectionsRepository, IVDriveProjectionsRepository
    {
        private readonly static TimeSpan CommitTransactionTimeout = TimeSpan.FromMilliseconds(200);
        private const int MAX_TRANSACTION_CHANGES = 1000;
        private readonly IPrioritizedQueue _queue;
        private readonly Timer _transactionTimer;
        private DateTime _lastApplyTimestamp;

        public VDriveProjectionsRepository(IDataProvider dataProvider, ISyncStateProvider syncStateProvider, IMessagesProvider messagesProvider, IChangeProcessor changeProcessor, ISubscriptionManager subscriptionManager, IPrioritizedQueue queue) :
            base(dataProvider, syncStateProvider, messagesProvider, changeProcessor, subscriptionManager)
        {
            _queue = queue;
            _transactionTimer = new Timer(OnTransactionTimerTick, null, CommitTransactionTimeout, CommitTransactionTimeout);
            MountedItems = new MountedSettingsProvider(new SettingsProvider(this));
            Workfolders = new WorkfoldersProvider(new SettingsProvider(this));
        }
        
        public IGuidListSettings MountedItems  { get; }
        public IGuidListSettings Workfolders { get; }

        protected override void BeforeApply()
        {
            base.BeforeApply();

            // Once more than 1000 changes have built up, the open transaction is committed first,
            // so the next apply starts a new one.
            if (_transactionChangeset != null && _transactionChangeset.Count > MAX_TRANSACTION_CHANGES)
            {
                CommitTransaction(true);
            }

            if (_transactionChangeset == null)
            {
                base.BeginApplyChangesTransaction();
            }

            // Refreshed on every apply, which postpones the idle commit. For example, applies
            // arriving every 100 ms keep the transaction open until the size limit is reached.
            _lastApplyTimestamp = DateTime.UtcNow;
        }

        private void OnTransactionTimerTick(object state)
        {
            // Runs on a thread-pool thread, so the commit is handed to the queue instead of
            // running here.
            if (IsReadyToCommitTransaction())
            {
                _queue.BeginInvoke(() => CommitTransaction(false), VirtualDriveQueuePriority.COMMIT_PRIORITY);
            }
        }

        private void CommitTransaction(bool force)
        {
            // The idle check is repeated because an apply may arrive between the tick and the
            // queued call running.
            if (force || IsReadyToCommitTransaction())
            {
                base.EndApplyChangesTransaction();
            }
        }

        private bool IsReadyToCommitTransaction()
        {
            // If the last apply was at 0 ms, a check at 250 ms gives 250 > 200, so the transaction
            // is ready; a check at 150 ms is not.
            return _transactionChangeset != null && DateTime.UtcNow - _lastApplyTimestamp > CommitTransactionTimeout;
        }
    
        public void Dispose()
        {
            CommitTransaction(true);
            _transactionTimer?.Dispose();
            base.UnsubscribeAll();
        }
    }
}
