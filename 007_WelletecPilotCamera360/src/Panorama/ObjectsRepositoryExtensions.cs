/*
 * Wraps the repository's object subscription stream as awaitable tasks. Each method subscribes an
 * observer to SubscribeObjects and returns the task of a TaskCompletionSource. The observer
 * completes that task once the requested objects arrive in the Loaded state. OnError and
 * OnCompleted do nothing, so only loaded objects complete a task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;

namespace Welletec.Pilot.Camera360.Panorama
{
    static class ObjectsRepositoryExtensions
    {
        public static Task<IEnumerable<IDataObject>> GetObjectsAsync(this IObjectsRepository repository, Guid[] ids)
        {
            var tcs = new TaskCompletionSource<IEnumerable<IDataObject>>();
            repository.SubscribeObjects(ids)
                .Subscribe(new ObserverMany(ids, tcs));
            return tcs.Task;
        }

        public static Task<IDataObject> GetObjectAsync(this IObjectsRepository repository, Guid id)
        {
            var tcs = new TaskCompletionSource<IDataObject>();
            repository.SubscribeObjects(new[] { id })
                .Subscribe(new Observer(id, tcs));
            return tcs.Task;
        }

        class ObserverMany : IObserver<IDataObject>
        {
            private readonly List<Guid> _ids;
            private readonly TaskCompletionSource<IEnumerable<IDataObject>> _tcs;
            private readonly List<IDataObject> _loaded = new List<IDataObject>();


            public ObserverMany(IEnumerable<Guid> ids, TaskCompletionSource<IEnumerable<IDataObject>> tcs)
            {
                // Copied into a list so that Contains and Count can be checked on every
                // notification.
                _ids = ids.ToList();
                _tcs = tcs;
            }


            public void OnNext(IDataObject value)
            {
                // Accepts each requested id once, and only when it is Loaded. Repeat notifications
                // for an id already held are dropped, so the count comparison below stays exact.
                if (_ids.Contains(value.Id) && !_loaded.Exists(x => x.Id == value.Id) && value.State == DataState.Loaded)
                {
                    _loaded.Add(value);
                }
                // Example with ids {A, B}: A loads, giving a count of 1 and no result; B then
                // loads, giving 2 == 2, so the task completes.
                if (_ids.Count == _loaded.Count)
                {
                    // TrySetResult tolerates notifications that keep arriving after the task has
                    // completed.
                    _tcs.TrySetResult(_loaded);
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }

        public class Observer : IObserver<IDataObject>
        {
            private readonly Guid _id;
            private readonly TaskCompletionSource<IDataObject> _tcs;

            public Observer(Guid id, TaskCompletionSource<IDataObject> tcs)
            {
                _id = id;
                _tcs = tcs;
            }


            public Guid Id
            {
                get { return _id; }
            }

            public void OnNext(IDataObject value)
            {
                // Notifications for other ids, or for objects not yet Loaded, leave the task
                // pending until a loaded one arrives.
                if (_id != value.Id || value.State != DataState.Loaded)
                {
                    return;
                }


                _tcs.TrySetResult(value);
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
