/*
 * Batches index commits: each write report restarts a one-shot timer, and its thread-pool callback
 * commits under the same lock that write reports and Dispose take. The first uncommitted write
 * opens a window that caps how far a commit can be pushed back, and every commit attempt closes
 * that window.
 */
using System;
using System.Threading;
using log4net;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Commits an index writer in the background. After a write the commit waits until writes
    /// have paused for idleDelay milliseconds, but never longer than maxDelay milliseconds after
    /// the first uncommitted write. OnCommit is raised after each commit; Dispose commits what is
    /// still pending.
    /// </summary>
    internal class SearchIndexCommiter : IDisposable
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(SearchIndexCommiter));
        private readonly IIndexWriter _writer;
        private readonly int _maxDelay;
        private readonly int _idleDelay;
        private readonly object _sync = new object();
        private readonly Timer _timer;
        private DateTime? _firstWrite;
        private bool _isDisposed;

        public SearchIndexCommiter(IIndexWriter writer, int maxDelay, int idleDelay)
        {
            // Equal delays are allowed; in that case each commit fires idleDelay after the first
            // write of a batch.
            if (maxDelay < idleDelay)
                throw new ArgumentException("The maximum delay cannot be shorter than the idle delay.", nameof(maxDelay));

            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _maxDelay = maxDelay;
            _idleDelay = idleDelay;
            _timer = new Timer(_ => CommitPending(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public event EventHandler OnCommit;

        public void OnWriteActivity()
        {
            lock (_sync)
            {
                if (_isDisposed)
                    return;

                var now = DateTime.UtcNow;
                if (_firstWrite == null)
                    _firstWrite = now;

                // Example with maxDelay 5000 and idleDelay 1000: a first write at 0 gives due
                // 1000. A write at 4500 gives untilMax 500, so due is 500. A write at 5200 gives
                // untilMax -200, which is clamped to 0, so the commit runs at once.
                var untilMax = _maxDelay - (int)(now - _firstWrite.Value).TotalMilliseconds;
                var due = Math.Max(0, Math.Min(_idleDelay, untilMax));
                _timer.Change(due, Timeout.Infinite);
            }
        }

        private void CommitPending()
        {
            lock (_sync)
            {
                if (_isDisposed)
                    return;
                Commit();
            }
        }

        private void Commit()
        {
            // Cleared before the commit is tried, so a failed or empty commit still starts a fresh
            // window at the next write.
            _firstWrite = null;
            try
            {
                if (!_writer.HasUncommittedChanges())
                    return;

                _writer.Commit();
            }
            catch (Exception e)
            {
                _logger.Error("Search index commit failed", e);
                return;
            }

            // Raised only after a commit that had changes and succeeded, while _sync is still
            // held.
            OnCommit?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_isDisposed)
                    return;

                // The timer is stopped before the final commit; a callback already waiting on the
                // lock finds _isDisposed set and returns.
                _timer.Dispose();
                Commit();
                _isDisposed = true;
            }
        }
    }
}
