/*
 * Watches a coordination model and the objects beneath it, passes loaded changes to a listener,
 * and adds subscriptions as new children appear. The base class sends each object notification to
 * ProcessObject. Valid objects are queued under their id on ParallelQueue. The listener then
 * decides, blocking until its async answer arrives, whether to go on. If it does, the children of
 * a model or folder, or a shortcut's target, get their own entries in the shared Subscriptions
 * dictionary. Deleted, forbidden or foreign-type objects lose their subscription and their
 * shortcut target's, and the listener is told they are unavailable.
 */
using Welletec.Pilot.SDK;
using DataState = Welletec.Pilot.ProjectionsRepository.DataState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    class BimCoordinationModelObjectChangeWatcher : BimObjectChangeWatcherBase<ICoordinationModelChangeWatcherListener>
    {
        private readonly IBimCoordinationModelWatcherUtils _watcherUtils;

        public BimCoordinationModelObjectChangeWatcher(IObjectsRepository repository, IExceptionListener exceptionListener, IBimCoordinationModelWatcherUtils watcherUtils)
            : base(repository, exceptionListener)
        {
            // Runs before _watcherUtils is assigned. It reads only the repository and the type
            // fields, so that order is harmless.
            UpdateBimTypes();
            _watcherUtils = watcherUtils;
        }

        public override void Subscribe(Guid coordinationModelId, ICoordinationModelChangeWatcherListener listener)
        {
            // The type flag is false only when the base constructor got no repository. In that
            // case nothing is subscribed and no listener is stored.
            if (!SubscribedTypes())
                return;
            base.Subscribe(coordinationModelId, listener);
        }

        private void TrySubscribeCoordinationModelObject(IDataObject dataObject)
        {
            // The keys are child ids. A child already in Subscriptions is skipped, so repeated
            // notifications for the same model do not stack subscriptions.
            HashSet<Guid> set = new HashSet<Guid>(dataObject.TypesByChildren.Select(o => o.Key));

            foreach (var id in set)
            {
                if (!Subscriptions.ContainsKey(id))
                {
                    // Each child gets its own stream under its own id, so ProcessUnavailableObject
                    // can later drop just that one.
                    var subscription = Repository
                        .SubscribeObjects(new[] { id })
                        .Subscribe(this);

                    Subscriptions.TryAdd(id, subscription);
                }
            }
        }

        private void TrySubscribeCoordinationModelFolderObject(IDataObject dataObject)
        {
            foreach (var id in dataObject.TypesByChildren)
            {
                if (!Subscriptions.ContainsKey(id.Key))
                {
                    var subscription = Repository
                        .SubscribeObjects(new[] { id.Key })
                        .Subscribe(this);

                    Subscriptions.TryAdd(id.Key, subscription);
                }
            }
        }

        protected override void ProcessObject(IDataObject dataObject)
        {
            // Notifications in any other state, such as one still loading, are ignored until a
            // Loaded one arrives.
            if (dataObject.State != DataState.Loaded)
                return;

            if (IsDeletedOrForbidden(dataObject) || !IsValidCoordinationModelType(dataObject.Type))
            {
                ProcessUnavailableObject(dataObject);
                return;
            }

            // A listener result of false stops here, so no children or shortcut target are
            // subscribed for this object.
            ParallelQueue.Enqueue(dataObject.Id, () =>
            {
                if (!Listener.OnBimObjectChangedAsync(dataObject, true).GetAwaiter().GetResult())
                    return;

                if (IsCoordinationModelType(dataObject.Type))
                {
                    TrySubscribeCoordinationModelObject(dataObject);
                }
                else if (IsCoordinationModelFolderType(dataObject.Type))
                {
                    TrySubscribeCoordinationModelFolderObject(dataObject);
                }
                else if (IsShortcutType(dataObject.Type))
                {
                    // Subscribe on shortcut object and on target too
                    var shortcutTargetId = _watcherUtils.GetShortcutTargetId(dataObject);
                    // Guid.Empty means the shortcut has no readable target attribute, so only the
                    // shortcut itself stays watched.
                    if (shortcutTargetId != Guid.Empty)
                        TrySubscribe(shortcutTargetId);
                }
            });
        }

        private void ProcessUnavailableObject(IDataObject dataObject)
        {
            if (Subscriptions.TryRemove(dataObject.Id, out var subscription))
            {
                subscription.Dispose();
            }

            // Removes the target subscription that was added when the shortcut was processed. For
            // objects without the shortcut attribute this yields Guid.Empty and nothing more is
            // removed.
            var shortcutTargetId = _watcherUtils.GetShortcutTargetId(dataObject);
            if (shortcutTargetId != Guid.Empty
                && Subscriptions.TryRemove(shortcutTargetId, out var subscriptionToShortcutTarget))
            {
                subscriptionToShortcutTarget.Dispose();
            }

            // Subscriptions are dropped at once, but the listener call is queued under the
            // object's id, like change notifications.
            ParallelQueue.Enqueue(dataObject.Id, () =>
            {
                Listener.OnBimObjectIsUnavailable(dataObject);
            });
        }
    }
}
