/*
 * Exposes the server's BIM services to remote callers. The constructor only stores its
 * dependencies, and RegisterCommands hands each one to the remote commands API under an interface
 * type. RegisterCommands must run after construction before any of these services can be reached
 * remotely. The settings handler is the only one built here: a BimSettingsProvider wrapped around
 * the stored settings reader.
 */
using Welletec.Pilot.BimConverters.Core.ExternalQueue;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.ExternalTask;
using Welletec.Pilot.BimServer.Process.Remote;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using Welletec.Pilot.BimUtils.SettingsData;
namespace Welletec.Pilot.BimServer.Process;

internal class ServerCommandsService
{
    private readonly IBimOperationsManager _bimOperationsManager;
    private readonly IRemoteCommandsApi _remoteCommandsApi;
    private readonly IFileOperationManager _fileOperationManager;
    private readonly IRebuildManager _rebuildManager;
    private readonly ISettingsReader _settingsReader;
    private readonly IModelMetadataUpdater _modelMetadataUpdater;
    private readonly ICollisionDetector _collisionDetector;
    private readonly IBimModelChecker _bimModelChecker;
    private readonly ICoordinationModelManager _coordinationModelManager;
    private readonly IExternalTasksListenersContainer _externalTasksListenerContainer;

    /// <summary>
    /// One object may be passed under several of these interfaces; nothing here checks for that or
    /// deduplicates it, and each field simply keeps the reference it is given.
    /// </summary>
    public ServerCommandsService(IRemoteCommandsApi remoteCommandsApi, 
        IBimOperationsManager bimOperationsManager,
        IFileOperationManager fileOperationManager,
        IRebuildManager rebuildManager,
        ISettingsReader settingsReader,
        IModelMetadataUpdater modelMetadataUpdater,
        ICollisionDetector collisionDetector,
        IBimModelChecker bimModelChecker,
        ICoordinationModelManager coordinationModelManager,
        IExternalTasksListenersContainer externalTasksListenerContainer)
    {
        _bimOperationsManager = bimOperationsManager;
        _remoteCommandsApi = remoteCommandsApi;
        _fileOperationManager = fileOperationManager;
        _rebuildManager = rebuildManager;
        _settingsReader = settingsReader;
        _modelMetadataUpdater = modelMetadataUpdater;
        _collisionDetector = collisionDetector;
        _bimModelChecker = bimModelChecker;
        _coordinationModelManager = coordinationModelManager;
        _externalTasksListenerContainer = externalTasksListenerContainer;
    }

    /// <summary>
    /// Each call creates a new BimSettingsProvider and registers every handler again. The generic
    /// argument, not the object's runtime type, decides which interface a handler is registered
    /// under.
    /// </summary>
    public void RegisterCommands()
    {
        _remoteCommandsApi.RegisterCommandHandler<IBimOperationsManager>(_bimOperationsManager);
        var settingsProvider = new BimSettingsProvider(_settingsReader);
        _remoteCommandsApi.RegisterCommandHandler<IBimSettingsProvider>(settingsProvider);
        _remoteCommandsApi.RegisterCommandHandler<IFileOperationManager>(_fileOperationManager);
        _remoteCommandsApi.RegisterCommandHandler<IModelMetadataUpdater>(_modelMetadataUpdater);
        _remoteCommandsApi.RegisterCommandHandler<ICollisionDetector>(_collisionDetector);
        _remoteCommandsApi.RegisterCommandHandler<IBimModelChecker>(_bimModelChecker);
        _remoteCommandsApi.RegisterCommandHandler<IRebuildManager>(_rebuildManager);
        _remoteCommandsApi.RegisterCommandHandler<ICoordinationModelManager>(_coordinationModelManager);
        _remoteCommandsApi.RegisterCommandHandler<IExternalTasksListenersContainer>(_externalTasksListenerContainer);
    }
}
