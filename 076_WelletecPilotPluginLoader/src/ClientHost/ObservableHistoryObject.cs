/*
 * Loads the history items for a set of ids once and replays them to each observer as SDK history
 * items. Each Subscribe call starts an asynchronous repository load and queues its handling on the
 * WPF application dispatcher. There the items are awaited, converted one by one and followed by
 * OnCompleted, or a failure is forwarded to OnError. No repository subscription is kept, so a
 * subscriber sees a single batch. Disposing it only raises a flag that suppresses delivery that
 * has not yet started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    class ObservableHistoryObject : NotifyingDisposable, IObservable<IHistoryItem>
    {
        private readonly IProjectionsRepository _repository;
        private readonly Guid[] _ids;
        private readonly DisposableObjects _subscribers = new DisposableObjects();

        public ObservableHistoryObject(IProjectionsRepository repository, IEnumerable<Guid> ids)
        {
            _repository = repository;
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<IHistoryItem> observer)
        {
            return _subscribers.Add(new Unsubscriber(observer, _repository, _ids));
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscribers.Dispose();
        }

        private class Unsubscriber : NotifyingDisposable
        {
            private readonly IObserver<IHistoryItem> _observer;
            private readonly IProjectionsRepository _repository;
            private volatile bool _isDisposed;

            public Unsubscriber(IObserver<IHistoryItem> observer, IProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                // The load starts at once, before the dispatcher runs ItemsOnNext, so the fetch
                // overlaps the wait for the UI thread.
                var task = repository.GetHistoryItemsAsync(ids);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => ItemsOnNext(task)));
            }

            /// <summary>
            /// This is async void; a failed load is reported through the observer's OnError.
            /// </summary>
            private async void ItemsOnNext(Task<IEnumerable<INHistoryItem>> task)
            {
                if (_isDisposed)
                {
                    return;
                }

                IEnumerable<INHistoryItem> items;
                try
                {
                    // This method starts on the application dispatcher, so the await resumes there
                    // and the observer calls below run on that thread.
                    items = await task;
                }
                catch (Exception e)
                {
                    if (!_isDisposed)
                    {
                        _observer.OnError(e);
                    }
                    return;
                }
                foreach (var item in items)
                {
                    _observer.OnNext(DataObjects.Create(item, _repository.AsBackend()));
                }
                // Sent even when the load returned no items, so an empty history still completes
                // the stream.
                _observer.OnCompleted();
            }

            public override void Dispose()
            {
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
