using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Runs every read and write of a database on one worker thread. Writes are queued and grouped
    /// into one transaction, which is committed when no work has come for the timer period, when it
    /// has stayed open longer than the timeout, before a read that asks for it, and on Dispose.
    /// A read waits for its result; a write does not.
    /// </summary>
    public abstract class TransactionDatabaseThread : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TransactionDatabaseThread));

        private readonly ITransactionDatabase _database;
        private readonly int _transactionTimerPeriod;
        private readonly int _transactionTimerTimeout;
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Stopwatch _transactionAge = new Stopwatch();
        private readonly Thread _thread;
        private IDisposable _transaction;
        private bool _isDisposed;

        /// <param name="transactionTimerPeriod">Idle time in milliseconds after which open writes are committed.</param>
        /// <param name="transactionTimerTimeout">Longest time in milliseconds a transaction stays open under steady writes.</param>
        protected TransactionDatabaseThread(ITransactionDatabase database, int transactionTimerPeriod, int transactionTimerTimeout)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _transactionTimerPeriod = transactionTimerPeriod;
            _transactionTimerTimeout = transactionTimerTimeout;
            _thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        /// <summary>
        /// Runs the read on the worker thread and returns its result. With commitWrites the writes
        /// queued before it are committed first; without it the read sees them inside the open
        /// transaction.
        /// </summary>
        protected T Read<T>(Func<T> read, bool commitWrites = true)
        {
            if (Thread.CurrentThread == _thread)
                return read();

            var result = new TaskCompletionSource<T>();
            _queue.Add(() =>
            {
                try
                {
                    if (commitWrites)
                        Commit();
                    result.SetResult(read());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Queues the write inside the current transaction, opening one if none is open. A failed
        /// write is logged; the caller does not see it.
        /// </summary>
        protected void Write(Action write)
        {
            _queue.Add(() =>
            {
                try
                {
                    if (_transaction == null)
                    {
                        _transaction = _database.BeginTransaction();
                        _transactionAge.Restart();
                    }
                    write();
                }
                catch (Exception e)
                {
                    Logger.Error("Database write failed", e);
                }
            });
        }

        private void Run()
        {
            while (!_queue.IsCompleted)
            {
                Action action;
                try
                {
                    if (!_queue.TryTake(out action, _transactionTimerPeriod))
                    {
                        Commit();
                        continue;
                    }
                }
                catch (InvalidOperationException)
                {
                    break;
                }

                action();

                if (_transaction != null && _transactionAge.ElapsedMilliseconds >= _transactionTimerTimeout)
                    Commit();
            }
            Commit();
        }

        private void Commit()
        {
            if (_transaction == null)
                return;
            try
            {
                _transaction.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error("Database commit failed", e);
            }
            _transaction = null;
            _transactionAge.Reset();
        }

        /// <summary>
        /// Lets the queued work run, commits it and stops the thread; the database itself is not
        /// disposed here.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _queue.CompleteAdding();
            if (Thread.CurrentThread != _thread)
                _thread.Join();
            _queue.Dispose();
        }
    }
}
