/*
 * Keeps the current array of automation activities contributed by server extensions, each resolved
 * IServerActivity and IServerCommitActivity wrapped in a ServerActivityAdapter. The array is built
 * in the constructor and rebuilt on every metadata change, after which AutomationActivitiesUpdated
 * subscribers are notified.
 */
using System;
using System.Linq;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Extensions;

public class ServerExtensionActivityService : IExtensionsActivityService, IMetadataChangedListener
{
    private readonly IServerExtensionManager _serverExtensionManager;
    private readonly object _lock = new();
    /// <summary>
    /// Volatile so that AutomationActivities can be read without taking the lock while a rebuild
    /// swaps in a new array.
    /// </summary>
    private volatile IExtensionActivity[] _automationActivities;

    public ServerExtensionActivityService(IServerExtensionManager serverExtensionManager)
    {
        _serverExtensionManager = serverExtensionManager;
        UpdateAutomationActivitiesCore();
    }

    public IExtensionActivity[] AutomationActivities => _automationActivities;

    private void UpdateAutomationActivitiesCore()
    {
        var automationActivities = GetActivityArray();
        lock (_lock)
        {
            _automationActivities = automationActivities;
        }
    }

    private IExtensionActivity[] GetActivityArray()
    {
        var activities = _serverExtensionManager.Resolve<IServerActivity>();
        var commitActivities = _serverExtensionManager.Resolve<IServerCommitActivity>();
        // Commit activities follow plain ones, and Select's explicit type arguments treat both as
        // IServerActivity.
        var result = activities.Concat(commitActivities).Select<IServerActivity, IExtensionActivity>(x => new ServerActivityAdapter(x));
        return result.ToArray();
    }

    public void OnMetadataChanged(INMetadata metadata)
    {
        var automationActivities = GetActivityArray();
        EventHandler handler;
        lock (_lock)
        {
            _automationActivities = automationActivities;
            // The handler is copied inside the lock and invoked outside it, so subscribers run
            // without holding _lock.
            handler = AutomationActivitiesUpdated;
        }

        if (handler == null) return;
        handler.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler AutomationActivitiesUpdated;
}
