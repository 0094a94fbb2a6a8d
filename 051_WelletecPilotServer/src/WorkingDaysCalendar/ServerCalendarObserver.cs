/*
 * Keeps a working-days calculator in step with the calendar objects stored on the server. The
 * observer builds the calculator over the database backend and exposes it through an async
 * wrapper. LoadAsync then starts a watcher session rooted at the calendar root object, which
 * forwards added, updated and removed calendar objects to the calculator. The session rebuilds its
 * watched types whenever the types cache reports a change. Dispose tears the session down, which
 * also unsubscribes it from the types cache.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.ObjectsWatcher;
using log4net;

namespace Welletec.Pilot.Server.WorkingDaysCalendar
{
    class ServerCalendarObserver : IServerCalendarObserver
    {
        private log4net.ILog _logger = LogManager.GetLogger(typeof(ServerCalendarObserver));
        private WorkingDaysCalculatorAsyncWrapper _workingDaysCalculator;
        private ServerCalendarObserverSession _session;
        private ICachingLayer _cachingLayer;
        private IChangesetCompletedNotifier _changesetNotifier;
        private IServerTypesCache _typesCache;
        private WorkingDaysCalculator _workingDaysCalculatorSource;

        public ServerCalendarObserver(IServerTypesCache typesCache, IChangesetCompletedNotifier changesetNotifier, IDatabaseBackend backend, ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;
            _changesetNotifier = changesetNotifier;
            _typesCache = typesCache;

            _workingDaysCalculatorSource = new WorkingDaysCalculator(backend, false);
            _workingDaysCalculator = new WorkingDaysCalculatorAsyncWrapper(_workingDaysCalculatorSource);
        }

        public IAsyncWorkingDaysCalculator WorkingDaysCalculator => _workingDaysCalculator;

        public async Task LoadAsync()
        {
            try
            {
                // The raw calculator, not the wrapper, receives the change notifications.
                _session = new ServerCalendarObserverSession(_workingDaysCalculatorSource, _typesCache, _changesetNotifier, _cachingLayer);
                await _session.InitAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                // Runs in finally so the wrapper is marked initialized even when session setup
                // fails and the error is only logged.
                _workingDaysCalculator.Initialized();
            }
        }

        public void Dispose()
        {
            // Null if LoadAsync was never called or the session constructor threw.
            if (_session != null)
                _session.Dispose();
        }
    }

    class ServerCalendarObserverSession : ObjectsWatcher.ServerObjectsWatcher
    {
        private ICalendarChangeListener _listener;

        public ServerCalendarObserverSession(ICalendarChangeListener listener, IServerTypesCache typesCache, IChangesetCompletedNotifier changesetNotifier, ICachingLayer cachingLayer) 
            : base(DObject.WorkingDaysCalendarRootId, typesCache, changesetNotifier, cachingLayer)
        {
            _listener = listener;
            // Called once directly so the watched types are set before any change event arrives.
            SetWathcingTypes(this, EventArgs.Empty);
            typesCache.OnChange += SetWathcingTypes;
        }

        void SetWathcingTypes(object sender, EventArgs e)
        {
            // Leaf types and the single folder type are taken from the current contents of the
            // types cache.
            var types = CalendarUtils.GetCalendarTypes(_typesCache.Types.Values);
            SetLeafTypeNames(types.LeafTypes);
            SetFolderTypeNames(new[] { types.Folder });
        }

        protected override void HandleAdded(INObject obj)
        {
            _listener.NotifyAdded(obj);
        }

        protected override void HandleUpdated(INObject obj)
        {
            _listener.NotifyUpdated(obj);
        }

        protected override void HandleRemoved(Guid id)
        {
            _listener.NotifyRemoved(id);
        }

        public override void Dispose()
        {
            // The guard makes a repeated Dispose a no-op, so the handler is detached only once.
            if (_disposed) return;
            base.Dispose();
            _typesCache.OnChange -= SetWathcingTypes;
        }
    }
}
