/*
 * Wraps another IVersionsUpdater and forwards each call to it as an action queued with
 * IContextThreadDispatcher.BeginInvoke, so the wrapped updater runs on the dispatcher's thread
 * rather than the caller's. Every public method returns as soon as its action is queued. The
 * lambdas capture the argument references, so a list passed in is read when the queued action
 * runs, not when the call is made. Unloading is queued at Background priority and every other call
 * at Normal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions
{
  public class DispatchingVersionsUpdater : IVersionsUpdater
  {
    private readonly IVersionsUpdater _versionsUpdater;
    private readonly IContextThreadDispatcher _dispatcher;

    public DispatchingVersionsUpdater(IVersionsUpdater versionsUpdater, IContextThreadDispatcher dispatcher)
    {
      _versionsUpdater = versionsUpdater;
      _dispatcher = dispatcher;
    }

    public void InvalidateVersions(IReadOnlyList<FileVersion> versions, bool refresh = true, List<Guid> modelPartContext = null)
    {
      RunAsync(() => _versionsUpdater.InvalidateVersions(versions, refresh, modelPartContext));
    }

    public void UnloadVersions(IReadOnlyList<FileVersion> versions)
    {
      RunAsync(() => _versionsUpdater.UnloadVersions(versions), DispatcherPriority.Background);
    }

    public void VersionsLoaded()
    {
      RunAsync(() => _versionsUpdater.VersionsLoaded());
    }

    public void OnModelPartChanged(IModelPartInfo modelPartInfos)
    {
      RunAsync(() => _versionsUpdater.OnModelPartChanged(modelPartInfos));
    }

    /// <summary>
    /// With DispatcherPriority.Invalid the priority argument is left out and the dispatcher's own
    /// overload picks it; any other value is passed through. The callers here pass either
    /// Background or the Normal default.
    /// </summary>
    private void RunAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
    {
      if (priority == DispatcherPriority.Invalid)
      {
        _dispatcher.BeginInvoke(action);
      }
      else
      {
        _dispatcher.BeginInvoke(action, priority);
      }
    }

    public void OnModelPartLoaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
    {
      RunAsync(() => _versionsUpdater.OnModelPartLoaded(modelPartInfo, remarks));
    }

    public void OnModelPartUnloaded(IModelPartInfo modelPartInfo, List<Guid> remarks)
    {
      RunAsync(() => _versionsUpdater.OnModelPartUnloaded(modelPartInfo, remarks));
    }
  }
}
