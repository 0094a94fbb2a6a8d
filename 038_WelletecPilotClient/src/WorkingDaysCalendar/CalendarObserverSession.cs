/*
 * Watches the working-days calendar root and its descendants through the ObjectsWatcher base. It
 * forwards each added, updated or removed object to the change listener. The constructor
 * subscribes to metadata notifications and starts the watch with an init listener. That listener's
 * AllDescendantsLoaded event calls the initializer's Initialized. On each metadata notification,
 * calendar leaf types are recomputed from the repository and any new names are added to the shared
 * leaf-type set. The base therefore sees types that appear after the session starts.
 */
using System;
using System.Collections.Concurrent;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.WorkingDaysCalendar
{
    internal class CalendarObserverSession : ObjectsWatcher, IListener<INMetadata>, IDispatchingListener
    {
        private readonly ICalendarChangeListener _listener;

        public CalendarObserverSession(
            ConcurrentDictionary<string, byte> leafTypeNames,
            ConcurrentDictionary<string, byte> folderTypeNames,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher,
            ICalendarChangeListener listener,
            ICalendarInitializer initializer)
        : base(DObject.WorkingDaysCalendarRootId, leafTypeNames, folderTypeNames, repository, connectionListener, dispatcher)
        {
            _listener = listener;
            var listenerForInitialObject = new ObservableHierarchyInitListener(Guid.Empty);
            // Registers this session for metadata notifications, which arrive in Notify.
            _repository.Subscribe(this);
            // The handler is attached before Init runs, so it is in place whenever the initial
            // load reports completion.
            listenerForInitialObject.AllDescendantsLoaded += (sender, args) =>
            {
                initializer.Initialized();
            };
            Init(listenerForInitialObject);
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        protected override void HandleAdded(IObject obj)
        {
            _listener.NotifyAdded(obj.Source);
        }

        protected override void HandleUpdated(IObject obj)
        {
            _listener.NotifyUpdated(obj.Source);
        }

        protected override void HandleRemoved(Guid id)
        {
            _listener.NotifyRemoved(id);
        }

        /// <summary>
        /// The event payload is ignored and all current repository types are rescanned. TryAdd
        /// skips names already present, and names are never removed.
        /// </summary>
        public void Notify(System.Collections.Generic.IEnumerable<INMetadata> e)
        {
            foreach (var leafTypeName in CalendarUtils.GetCalendarTypes(_repository.GetTypes().Values).LeafTypes)
            {
                _leafTypeNames.TryAdd(leafTypeName, 0);
            }
        }
    }
}
