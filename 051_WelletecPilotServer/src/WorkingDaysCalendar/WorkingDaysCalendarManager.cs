/*
 * Keeps a working-days calculator in step with the calendar objects under the working-days
 * calendar root. ServerCalendarObserver builds the calculator over the database backend and
 * exposes it through an async wrapper. LoadAsync starts a watcher session that forwards added,
 * updated and removed calendar objects to the calculator. The session recomputes which type names
 * to watch whenever the types cache changes.
 */
using System;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Core.WorkingDaysCalendar;
using System.Threading.Tasks;
using Welletec.Pilot.Server.ObjectsWatcher;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server.WorkingDaysCalendar;

internal class ServerCalendarObserver : IServerCalendarObserver, IDisposable
{
    private WorkingDaysCalculatorAsyncWrapper _workingDaysCalculator;
    private ServerCalendarObserverSession _session;
    private ICachingLayer _cachingLayer;
    private IChangesetCompletedNotifier _changesetNotifier;
    private IServerTypesCache _typesCache;
    private WorkingDaysCalculator _workingDaysCalculatorSource;
    private ILog _logger = LogManager.GetLogger(typeof(ServerCalendarObserver));

    public ServerCalendarObserver(IServerTypesCache typesCache, IChangesetCompletedNotifier changesetNotifier, IDatabaseBackend backend, ICachingLayer cachingLayer)
    {
        _cachingLayer = cachingLayer;
        _changesetNotifier = changesetNotifier;
        _typesCache = typesCache;

        // The same calculator instance is the session's change listener and the wrapper's source,
        // so notifications update what callers of WorkingDaysCalculator query.
        _workingDaysCalculatorSource = new WorkingDaysCalculator(backend, false);
        _workingDaysCalculator = new WorkingDaysCalculatorAsyncWrapper(_workingDaysCalculatorSource);
    }

    public IAsyncWorkingDaysCalculator WorkingDaysCalculator => _workingDaysCalculator;

    public async Task LoadAsync()
    {
        try
        {
            _session = new ServerCalendarObserverSession(_workingDaysCalculatorSource, _typesCache, _changesetNotifier, _cachingLayer);
            await _session.InitAsync();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
        finally
        {
            // Runs in finally, so the wrapper is marked initialized even when the session fails to
            // start; that error is only logged.
            _workingDaysCalculator.Initialized();
        }
    }

    public void Dispose()
    {
        // _session stays null when LoadAsync was never called.
        if (_session != null)
            _session.Dispose();
    }
}

internal class ServerCalendarObserverSession : ObjectsWatcher.ServerObjectsWatcher
{
    private ICalendarChangeListener _listener;

    public ServerCalendarObserverSession(ICalendarChangeListener listener, IServerTypesCache typesCache, IChangesetCompletedNotifier changesetNotifier, ICachingLayer cachingLayer)
        : base(DObject.WorkingDaysCalendarRootId, typesCache, changesetNotifier, cachingLayer)
    {
        _listener = listener;

        // One direct call sets the watched types before any types-cache change event arrives.
        SetWathcingTypes(this, EventArgs.Empty);

        typesCache.OnChange += SetWathcingTypes;
    }

    private void SetWathcingTypes(object sender, EventArgs e)
    {
        CalendarTypeNames names = CalendarUtils.GetCalendarTypes(_typesCache.Types.Values);

        SetLeafTypeNames(names.LeafTypes);
        // Exactly one folder type name is watched, the one CalendarUtils reports.
        SetFolderTypeNames(new string[] { names.Folder });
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
        if (_disposed)
            return;

        base.Dispose();

        // Unsubscribing stops the types cache from calling back into this disposed session.
        _typesCache.OnChange -= SetWathcingTypes;
    }
}
