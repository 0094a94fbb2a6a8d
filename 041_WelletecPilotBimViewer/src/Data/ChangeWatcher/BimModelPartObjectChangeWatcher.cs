/*
 * Watches a model part together with its relation and remark folders, and passes each loaded,
 * available change to the listener. As in the coordination model watcher, the base class routes
 * repository notifications into ProcessObject and listener calls are queued per object id.
 * Children of relation and remark folders are subscribed one by one, so an unavailable child drops
 * only its own subscription. Objects that are deleted, forbidden, or not file, relation, remark or
 * folder types are reported as unavailable instead.
 */
using Welletec.Pilot.SDK;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using System;
using System.Linq;
using System.Reactive.Linq;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    sealed class BimModelPartObjectChangeWatcher : BimObjectChangeWatcherBase<IModelPartChangeWatcherListener>, IBimModelPartTypeProvider
    {
        public BimModelPartObjectChangeWatcher(IObjectsRepository repository, IExceptionListener exceptionListener)
            : base(repository, exceptionListener) => UpdateBimTypes();

        public override void Subscribe(Guid id, IModelPartChangeWatcherListener listener)
        {
            // False only without a repository. An empty id is also ignored, so no listener is
            // stored in either case.
            if (!SubscribedTypes()) return;
            if (id == Guid.Empty) return;
            base.Subscribe(id, listener);
        }

        private void TrySubscribeRemarkFolderChildren(IDataObject remarkFolder)
        {
            foreach (var id in remarkFolder.TypesByChildren.Keys)
            {
                if (!Subscriptions.ContainsKey(id))
                {
                    // Child streams are filtered to Loaded before reaching this watcher.
                    // ProcessObject repeats the check for the unfiltered top-level stream.
                    var subscription = Repository.SubscribeObjects(new[] { id })
                             .Where(x => x.State == DataState.Loaded)
                             .Subscribe(this);

                    Subscriptions.TryAdd(id, subscription);
                }
            }
        }

        private void TrySubscribeRelationFolderChildren(IDataObject relationFolder)
        {
            foreach (var id in relationFolder.TypesByChildren.Keys)
            {
                if (!Subscriptions.ContainsKey(id))
                {
                    var subscription = Repository.SubscribeObjects(new[] { id })
                            .Where(x => x.State == DataState.Loaded)
                            .Subscribe(this);

                    Subscriptions.TryAdd(id, subscription);
                }
            }
        }

        protected override void ProcessObject(IDataObject dataObject)
        {
            if (dataObject.State != DataState.Loaded)
                return;

            if (IsDeletedOrForbidden(dataObject) || !IsValidModelPartType(dataObject.Type))
            {
                ProcessUnavailableObject(dataObject);
                return;
            }

            ParallelQueue.Enqueue(dataObject.Id, () =>
            {
                // Unlike the coordination model watcher, the listener cannot stop child
                // subscription. It is called first, and folder children are subscribed after it
                // returns.
                Listener.OnBimObjectChanged(dataObject);

                if (IsRelationFolderType(dataObject.Type))
                {
                    TrySubscribeRelationFolderChildren(dataObject);
                }
                else if (IsRemarkFolderType(dataObject.Type))
                {
                    TrySubscribeRemarkFolderChildren(dataObject);
                }
            });
        }

        private void ProcessUnavailableObject(IDataObject dataObject)
        {
            if (Subscriptions.TryRemove(dataObject.Id, out var subscription))
            {
                subscription.Dispose();
            }

            ParallelQueue.Enqueue(dataObject.Id, () =>
            {
                Listener.OnBimObjectIsUnavailable(dataObject);
            });
        }
    }
}
