/*
 * Wraps an IObjectsLoader whose success callback may fire in several partial batches. It holds
 * back the caller's handler until objects for all requested ids have arrived, then delivers them
 * together. Failure callbacks pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public class SimultaneousLoader : IObjectsLoader
    {
        private readonly IObjectsLoader _loader;

        public SimultaneousLoader(IObjectsLoader loader)
        {
            _loader = loader;
        }

        public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
        {
            var ids = idsToLoad.ToArray();
            var helper = new CallbackHelper(ids, childrenLoadedHandler);
            _loader.Load(ids, helper.CachedChildrenLoadHandler, childrenLoadFailedHandler);
        }

        /// <summary>
        /// Accumulates loaded objects per requested id across callbacks. One instance is made per
        /// Load call, so its state belongs to that request.
        /// </summary>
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

            /// <summary>
            /// Objects whose id was not requested are ignored, and a later object with the same id
            /// replaces the earlier one. For ids {A,B}, a batch [A] is stored without a call, and a
            /// batch [B] then triggers the handler with A and B.
            /// </summary>
            public void CachedChildrenLoadHandler(IEnumerable<IObject> objs)
            {
                var iObjects = objs.Where(loaded => _idsToLoad.Contains(loaded.Id));
                foreach (var obj in iObjects)
                {
                    _loadedItems[obj.Id] = obj;
                }

                if (_idsToLoad.Count == _loadedItems.Keys.Count && _loadedItems.Keys.All(z => _idsToLoad.Contains(z)))
                {
                    _childrenLoadedHandler.Invoke(_loadedItems.Values);
                }
            }
        }
    }
}
