/*
 * Keeps one host-created state object open across nested calls and commits it once.
 * BeginTransaction creates the state on first call and returns the same disposer until that
 * disposer runs Commit. Using opens a transaction only when none is open, so nested Using calls
 * share the outer state and leave committing to the outer scope. Commit hands the state to the
 * host, then disposes it and clears the current transaction even if either step throws. Dispose
 * commits whatever is still open.
 */
using System;

namespace Welletec.Pilot.Core
{
    public class TransactionManager<T> : ITransactionDatabase
        where T : class, IDisposable
    {
        private readonly ITransactionHost<T> _host;
        private Disposable _currentTransaction;

        public TransactionManager(ITransactionHost<T> host)
        {
            _host = host;
        }

        public void Using(Action<T> action)
        {
            using (GetTransaction())
            {
                action(_currentTransaction.State);
            }
        }

        public IDisposable BeginTransaction()
        {
            // Every call returns the same Disposable while a transaction is open. Disposing it
            // runs Commit, which clears the field, so the next call creates fresh state.
            return _currentTransaction ?? (_currentTransaction = new Disposable(_host.Create(), Commit));
        }

        private IDisposable GetTransaction()
        {
            // The no-op disposer stops an inner Using from committing a transaction that an outer
            // scope opened.
            return _currentTransaction == null ? BeginTransaction() : new DummyDisposable();
        }

        private void Commit()
        {
            // This is reached when a disposer from BeginTransaction is disposed twice, because the
            // first Commit already cleared the field.
            if (_currentTransaction == null)
                throw new InvalidOperationException();
            try
            {
                _host.Commit(_currentTransaction.State);
            }
            finally
            {
                try
                {
                    _currentTransaction.State.Dispose();
                }
                finally
                {
                    // The field is cleared in the innermost finally, so a failing host commit or
                    // state dispose still lets the next call start a new transaction.
                    _currentTransaction = null;
                }
            }
        }

        public void Dispose()
        {
            if (_currentTransaction != null)
                Commit();
        }

        class Disposable : IDisposable
        {
            private readonly Action _onDispose;

            public Disposable(T state, Action onDispose)
            {
                if (state == null) throw new ArgumentNullException("state");
                if (onDispose == null) throw new ArgumentNullException("onDispose");
                State = state;
                _onDispose = onDispose;
            }

            public T State { get; private set; }

            public void Dispose()
            {
                _onDispose();
            }
        }

        class DummyDisposable : IDisposable
        {
            public void Dispose() { }
        }
    }
}
