/*
 * Offers task-based loading of objects by id on top of a callback-style IObjectsLoader. When built
 * from a repository, it wraps an ObjectsLoader in a SimultaneousLoader, so the callback fires once
 * with the full requested set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{

    public class AsyncObjectLoader : IAsyncObjectLoader
    {
        private readonly IObjectsLoader _loader;

        public AsyncObjectLoader(IObjectsLoader loader)
        {
            _loader = loader;
        }

        public AsyncObjectLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher = null, OperationPriority priority = OperationPriority.Normal)
        {
            _loader = new SimultaneousLoader(new ObjectsLoader(repository, connectionListener, dispatcher, priority));
        }

        /// <summary>
        /// An empty id list returns an empty result at once without touching the loader. A load
        /// failure gives an empty list rather than a faulted task. TrySetResult lets only the first
        /// callback settle the task.
        /// </summary>
        public Task<IEnumerable<IObject>> LoadAsync(IEnumerable<Guid> idsToLoad)
        {
            var tcs = new TaskCompletionSource<IEnumerable<IObject>>();
            var guids = idsToLoad.ToArray();
            if (!guids.Any())
            {
                return Task.FromResult((IEnumerable<IObject>)new List<IObject>());
            }

            _loader.Load(guids, objs => { tcs.TrySetResult(objs); }, () => { tcs.TrySetResult(new List<IObject>()); });
            return tcs.Task;
        }

        /// <summary>
        /// Gives the default IObject value when the object was not delivered, such as after a
        /// failed load.
        /// </summary>
        public async Task<IObject> LoadAsync(Guid idToLoad)
        {
            var guids = new[] { idToLoad };
            return (await LoadAsync(guids)).FirstOrDefault();
        }
    }
}
