/*
 * Wraps a callback-based objects loader in tasks. Each Load call hands the ids to the inner loader
 * and completes a TaskCompletionSource from its success callback, or with an empty list from its
 * failure callback. The single-id overloads build a one-element array on top of that and take the
 * first result, or null when nothing came back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public class AsyncObjectLoader
    {
        private readonly IObjectsLoader _loader;

        public AsyncObjectLoader(IObjectsLoader loader)
        {
            _loader = loader;
        }

        public AsyncObjectLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher = null,
            OperationPriority priority = OperationPriority.Medium)
            : this(new ObjectsLoader(repository, connectionListener, dispatcher, priority))
        {
        }

        public Task<IEnumerable<IObject>> Load(IEnumerable<Guid> idsToLoad)
        {
            var objsTaskCompletionSource = new TaskCompletionSource<IEnumerable<IObject>>();
            var ids = idsToLoad.ToArray();
            // TrySetResult is used because the inner loader may report more than once. Only the
            // first report completes the task, and later reports are ignored.
            _loader.Load(ids, objs => objsTaskCompletionSource.TrySetResult(objs), () => objsTaskCompletionSource.TrySetResult(new List<IObject>()));
            return objsTaskCompletionSource.Task;
        }

        public async Task<IObject> Load(Guid idToLoad)
        {
            var ids = new[] { idToLoad };
            return (await Load(ids)).FirstOrDefault();
        }

        public async Task<INObject> GetObjectAsync(Guid idToLoad)
        {
            var ids = new[] { idToLoad };
            var obj = (await Load(ids)).FirstOrDefault();
            // Unwraps the loaded object to its Source, giving null when no object was returned.
            return obj?.Source;
        }
    }
}
