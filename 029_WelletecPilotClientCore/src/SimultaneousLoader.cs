/*
 * Decorates another IObjectsLoader so the caller's success handler gets all requested objects
 * together instead of partial batches. Each Load creates a CallbackHelper that collects reported
 * objects by id and calls through only when the collected ids match the requested set. The failure
 * handler is passed to the inner loader unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public class SimultaneousLoader : IObjectsLoader
    {
        private readonly IObjectsLoader _loader;

        public SimultaneousLoader(IObjectsLoader loader)
        {
            _loader = loader;
        }

        public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<DataClasses.IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
        {
            // Copied to an array once, so the helper and the inner loader see the same ids.
            var ids = idsToLoad.ToArray();
            var callbackHelper = new CallbackHelper(ids, childrenLoadedHandler);

            _loader.Load(ids, callbackHelper.CachedChildrenLoadHandler, childrenLoadFailedHandler);
        }

        private class CallbackHelper
        {
            private readonly Action<IEnumerable<IObject>> _childrenLoadedHandler;
            private readonly HashSet<Guid> _idsToLoad;
            private readonly Dictionary<Guid, IObject> _loadedItems = new Dictionary<Guid, IObject>();

            public CallbackHelper(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler)
            {
                _childrenLoadedHandler = childrenLoadedHandler;
                _idsToLoad = new HashSet<Guid>(idsToLoad);
            }

            public void CachedChildrenLoadHandler(IEnumerable<IObject> objs)
            {
                // Objects whose ids weren't requested are ignored, and a repeated id overwrites
                // its earlier entry.
                foreach (var loaded in objs.Where(loaded => _idsToLoad.Contains(loaded.Id)))
                {
                    _loadedItems[loaded.Id] = loaded;
                }

                // For example, requesting {A, B} with a first batch of A gives 1 of 2 and no call;
                // a second batch of B gives 2 of 2 and the handler gets A and B. Any later batch
                // calls it again with the full set. An empty request completes on the first
                // callback.
                if (_idsToLoad.Count == _loadedItems.Keys.Count && _loadedItems.Keys.All(z => _idsToLoad.Contains(z)))
                {
                    _childrenLoadedHandler(_loadedItems.Values);
                }
            }
        }
    }
}
