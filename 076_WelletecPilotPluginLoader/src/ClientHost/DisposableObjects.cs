/*
 * Keeps a lock-guarded list of self-reporting disposables. Add subscribes to each item's Disposed
 * event, so an item that disposes itself drops out of the list. Dispose disposes whatever is still
 * listed and then empties the list.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System;
    using System.Collections.Generic;

    internal class DisposableObjects : IDisposable
    {
        private readonly List<INotifyingDisposable> _disposables = new List<INotifyingDisposable>();

        public void Dispose()
        {
            lock (_disposables)
            {
                foreach (var disposable in _disposables)
                {
                    // Unsubscribing first matters if an item raises Disposed from inside its own
                    // Dispose: OnItemDisposed then does not run. Otherwise the reentrant lock
                    // would let it remove from the list during the foreach and make the
                    // enumeration throw.
                    disposable.Disposed -= OnItemDisposed;
                    disposable.Dispose();
                }
                _disposables.Clear();
            }
        }

        public T Add<T>(T item) where T : INotifyingDisposable
        {
            lock (_disposables)
            {
                _disposables.Add(item);
                item.Disposed += OnItemDisposed;
                return item;
            }
        }

        private void OnItemDisposed(object sender, EventArgs e)
        {
            lock (_disposables)
            {
                var item = (INotifyingDisposable)sender;
                item.Disposed -= OnItemDisposed;
                _disposables.Remove(item);
            }
        }
    }
}
