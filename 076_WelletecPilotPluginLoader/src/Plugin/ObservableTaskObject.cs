/*
 * Turns the host's task repository into an IObservable of task objects for a fixed set of ids.
 * Each Subscribe creates an Unsubscriber that registers itself as the repository listener for
 * those ids. It pushes the tasks already available, then pushes tasks again on each repository
 * notification until it is disposed. Tasks whose DataState is NotLoaded are never pushed.
 */
using System;
using System.Security.Permissions;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using System.Collections.Generic;
using System.Linq;


namespace Welletec.Pilot.PluginLoader.Plugin
{
    public class ObservableTaskObject : MarshalByRefObject, IObservable<SDK.ITaskObject>
    {
        private readonly IPluginProjectionsRepository _repository;
        private readonly Guid[] _ids;

        public ObservableTaskObject(IPluginProjectionsRepository repository, IEnumerable<Guid> ids)
        {
            _repository = repository;
            // The ids are copied into an array once. Later changes to the source sequence do not
            // affect subscriptions, and every subscriber watches the same ids.
            _ids = ids.ToArray();
        }

        public IDisposable Subscribe(IObserver<SDK.ITaskObject> observer)
        {
            // Each observer gets its own listener, and disposing the returned object is what stops
            // its notifications.
            return new Unsubscriber(observer, _repository, _ids);
        }

        private class Unsubscriber : MarshalByRefObject, IDisposable, IObjectsListener
        {
            private readonly IObserver<SDK.ITaskObject> _observer;
            private readonly IPluginProjectionsRepository _repository;
            private readonly Guid[] _ids;

            public Unsubscriber(IObserver<SDK.ITaskObject> observer, IPluginProjectionsRepository repository, Guid[] ids)
            {
                _observer = observer;
                _repository = repository;
                _ids = ids;
                // Registration happens before the initial read, so a task changed while the
                // current tasks are being fetched is still reported. The observer may then receive
                // the same task twice.
                repository.Subscribe(ids, this);
                var objectsToPush = repository.GetTasks(ids);
                foreach (var task in objectsToPush)
                {
                    if (task.DataState != DataState.NotLoaded)
                    {
                        _observer.OnNext(task);
                    }
                }
            }

            /// <summary>
            /// notificationType is ignored: any notification re-reads each listed task from the
            /// repository and pushes it only if it is loaded. The ids come from the notification,
            /// not from _ids.
            /// </summary>
            public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
            {
                foreach (var id in ids)
                {
                    var task = _repository.GetTask(id);
                    if (task.DataState != DataState.NotLoaded)
                    {
                        _observer.OnNext(task);
                    }
                }
            }

            /// <summary>
            /// Unregisters from the same ids it registered. OnCompleted is never sent to the
            /// observer.
            /// </summary>
            public void Dispose()
            {
                _repository.Unsubscribe(_ids, this);
            }

            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
