/*
 * A model part reached through a shortcut object. The model part's own data is handled by the base
 * BimModelPart. The parent id, shortcut id and transformation storage come from the shortcut
 * object instead. Building and dropping the cache do nothing until IsReady is set, which only
 * SetSource does, once both sources are non-null. InvalidateParent creates the project node on its
 * first call and later notifies the service when the shortcut's parent changes.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.ChangeWatcher;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.SDK;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource;

internal class BimModelPartShortcut : BimModelPart
{
    private IDataObject _shortcutSource;

    protected BimModelPartShortcut(
        IDataObject modelPart,
        IDataObject modelPartShortcut,
        IObjectsRepository repository,
        IObjectModifier modifier,
        IUpdateDataService updateDataService,
        IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher,
        IExceptionListener exceptionListener,
        IFileProvider fileProvider,
        IFilesInUseContainer filesInUseContainer,
        IBimCacheInitializationService bimCacheSyncService,
        Guid coordinationModelId,
        IRebuildOperationsListener operationsListener)
        : base(modelPart, repository, modifier, updateDataService, watcher, exceptionListener, fileProvider, filesInUseContainer, bimCacheSyncService, coordinationModelId, operationsListener)
    {
        _shortcutSource = modelPartShortcut;
    }

    public static BimModelPartShortcut Create(
        IDataObject modelPart,
        IDataObject modelPartShortcut,
        IObjectsRepository repository,
        IObjectModifier modifier,
        IUpdateDataService updateDataService,
        IBimObjectChangeWatcher<IModelPartChangeWatcherListener> watcher,
        IExceptionListener exceptionListener,
        IFileProvider fileProvider,
        IFilesInUseContainer filesInUseContainer,
        IBimCacheInitializationService bimCacheSyncService,
        Guid coordinationModelId,
        IRebuildOperationsListener operationsListener)
    {
        var res = new BimModelPartShortcut(modelPart, modelPartShortcut, repository, modifier, updateDataService, watcher, exceptionListener, fileProvider, filesInUseContainer, bimCacheSyncService, coordinationModelId, operationsListener);
        // Runs after construction has finished, so _shortcutSource is already assigned when the
        // check executes.
        res.CheckAttributes();
        return res;
    }

    /// <summary>
    /// Starts false even though the constructor receives both objects, so a freshly created
    /// shortcut ignores cache calls until SetSource runs once.
    /// </summary>
    public override bool IsReady { get; protected set; } = false;

    /// <summary>
    /// The part is parented where the shortcut sits, not where the model part itself lives.
    /// </summary>
    public override Guid ParentId => _shortcutSource.ParentId;

    public override Guid ShortcutId => _shortcutSource.Id;

    public override void BuildCache()
    {
        if (!IsReady)
            return;
        base.BuildCache();
    }

    public override void DropCache(bool restore = false)
    {
        if (!IsReady)
            return;
        base.DropCache(restore);
    }

    public override void InvalidateParent()
    {
        if (ProjectNode is null)
        {
            ProjectNode = BuildProjectNode();
            // Placement falls back to an empty placement when none is set yet.
            _updateDataService.AddOrUpdateNodes([ProjectNode], _localOrigin, Placement ?? ModelPartPlacement.EmptyModelPartPlacement());
        }
        else if (_shortcutSource.ParentId != ProjectNode.ParentGuid)
        {
            // Reached when the shortcut's parent no longer matches the parent guid recorded on the
            // project node.
            ProjectNode.WithParentId(_shortcutSource.ParentId);
            _updateDataService.OnModelPartChanged(this);
        }
    }

    public override void SetSource(IDataObject source, bool invalidateParent)
    {
        // The type of the incoming object decides which source is replaced. An object of another
        // type changes neither source but still reaches the readiness check below.
        if (_watcher.IsModelPartType(source.Type))
            base.SetSource(source, invalidateParent);
        else if (_watcher.IsShortcutType(source.Type))
        {
            _shortcutSource = source;
            if (invalidateParent)
                InvalidateParent();
        }

        // Readiness only ever turns on here; nothing in this class sets it back to false.
        if (Source is not null && _shortcutSource is not null)
            IsReady = true;
    }

    /// <summary>
    /// Transformation data is taken from the shortcut object rather than from the model part.
    /// </summary>
    protected override IDataObject GetTransformationStorageDataObject() => _shortcutSource;
}
