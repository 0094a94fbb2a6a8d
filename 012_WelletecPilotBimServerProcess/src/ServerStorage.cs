/*
 * Owns the connection to a remote server database and builds the BIM processing stack once that
 * connection is up. Start creates the HTTP client and RemoteSource and passes this object in as
 * the connection listener. RemoteSource then calls Connected with the database info. Connected
 * runs the update check, builds the data-layer objects when _dbInfo is still null, and runs
 * InitContextAsync to create the processing services and register remote commands. Stop and
 * Dispose release what a connection created, and Stop clears _dbInfo so the data layer is rebuilt
 * on the next connection. Status text for the host goes out through ConnectionStateMessage.
 */
using Welletec.Pilot.BimConverters.Core.ExternalQueue;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.ParserCore.Data;
using Welletec.Pilot.BimServer.Process.BimModelChecker;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.ChangeProcessor;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ExternalTask;
using Welletec.Pilot.BimServer.Process.FileProcessors;
using Welletec.Pilot.BimServer.Process.MetadataUpdater;
using Welletec.Pilot.BimServer.Process.ProcessingQueue;
using Welletec.Pilot.BimServer.Process.Remote;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimServer.Process.Updater;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Transport;
using log4net;
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Connection;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;
using Welletec.Pilot.Server.Api.Contracts;
namespace Welletec.Pilot.BimServer.Process;

internal class ServerStorage : IConnectionListener, IDisposable
{
    private readonly ILog _logger;
    private readonly IUpdateControllerFactory _updateControllerFactory;
    private readonly IMetadataChecker _metadataChecker;
    private readonly IProcessingContext _processingContext;
    /// <summary>
    /// Kept from Start for the update check, the success message and the database name passed to
    /// the external queue service.
    /// </summary>
    private ConnectionCredentials _credentials;
    private HttpPilotClient _client;

    private FileStorageProvider _fileStorage;
    private SettingsReader _settingsReader;
    private RemoteSource _remoteSource;
    private IFileProcessingService _fileProcessingService;
    private DataSource _dataSource;
    private IBimOperationsCallback _bimOperationsCallback;
    private ICoordinationModelService _coordinationModelService;
    private IFileSearcher _fileSearcher;
    private IBimSolidStorageFactory _solidStorageFactory;
    private IFileProcessorFactory _fileProcessorFactory;
    private IModelMetadataUpdater _modelMetadataUpdater;
    
    /// <summary>
    /// Null until Connected builds the data layer. Stop resets it, so the next connection builds a
    /// new one.
    /// </summary>
    private DDatabaseInfo _dbInfo;
    /// <summary>
    /// Stays null when TryCreateAsync returns none; both places that use it check for null first.
    /// </summary>
    private ExternalQueueService _externalQueueService;

    /// <summary>
    /// Carries the update-required notices, the success message and error text from Connected and
    /// Disconnected.
    /// </summary>
    public event EventHandler<string> ConnectionStateMessage;

    public ServerStorage(ILog logger, IUpdateControllerFactory updateControllerFactory, IMetadataChecker metadataChecker, IProcessingContext processingContext)
    {
        _logger = logger;
        _updateControllerFactory = updateControllerFactory;
        _metadataChecker = metadataChecker;
        _processingContext = processingContext;
    }

    /// <summary>
    /// Error covers both "never started" and "not connected"; this method returns no other
    /// non-online value.
    /// </summary>
    public ConnectionState GetConnectionState()
    {
        if (_remoteSource == null)
            return ConnectionState.Error;

        return
            _remoteSource.IsConnected
                ? ConnectionState.Online
                : ConnectionState.Error;
    }

    public void Start(ConnectionCredentials credentials)
    {
        // Calling Start while online does nothing, so the existing client and RemoteSource are not
        // replaced.
        if (GetConnectionState() == ConnectionState.Online)
            return;
        _credentials = credentials;

        _client = new HttpPilotClient(_credentials.GetConnectionString(), _credentials.GetConnectionProxy());
        _remoteSource = new RemoteSource(_client, credentials, this);

        try
        {
            // On failure, Stop tears down the half-built client and RemoteSource before the
            // exception is rethrown, so a later Start begins from scratch.
            _remoteSource.StartUpConnect();
        }
        catch (Exception)
        {
            Stop();
            throw;
        }
    }

    /// <summary>
    /// Errors during teardown are logged at Info and swallowed, so Stop called from Start's failure
    /// path does not replace the exception Start rethrows.
    /// </summary>
    public void Stop()
    {
        try
        {
            // Dispose runs first, so the file-processing and external-queue services are released
            // before the processing context and update controller factory.
            Dispose();

            _processingContext?.Dispose();
            _updateControllerFactory?.Dispose();

            // Clearing _dbInfo makes the next Connected rebuild the data layer against the new
            // RemoteSource.
            _dbInfo = null;
            _remoteSource?.ForceOffline();
            _remoteSource = null;
            _client?.Dispose();
            _client = null;
        }
        catch (Exception ex)
        {
            _logger.Info("Error while disconnecting: " + ex.Message);
        }
    }

    public void Connected(DDatabaseInfo dbInfo)
    {
        try
        {
            // Services from a previous connection are released here because InitContextAsync below
            // creates new ones.
            Dispose();
            var updateState = _updateControllerFactory.CreateUpdateController(_credentials).Update();
            // When an update is required, the method only raises a message and returns without
            // initialising anything.
            if (updateState == ClientUpdateState.ServerUpdateRequired)
            {
                ConnectionStateMessage?.Invoke(this, "Info: Pilot-Server update required.");
                return;
            }
            if (updateState == ClientUpdateState.NeedToUpdate)
            {
                ConnectionStateMessage?.Invoke(this, "Info: Pilot-BIM-Server update required. Starting update ...");
                return;
            }

            // Later calls reuse the objects built here while _dbInfo stays set; only the first
            // Connected after construction or after Stop creates them.
            if (_dbInfo == null)
            {
                _dbInfo = dbInfo;
                // The file storage keeps files in the service's temp directory and loads them
                // through a FileLoader on the same RemoteSource.
                _fileStorage = new FileStorageProvider(ProcessUtils.Instance.GetBimServerTempDirectory(), new FileLoader(_remoteSource));
                var uploader = new ChangesetUploader(_remoteSource, _fileStorage, _logger);

                _dataSource = new DataSource(_remoteSource, _dbInfo, uploader, _fileStorage);
                _remoteSource.SetRemoteApiListener(_dataSource);
                _bimOperationsCallback = _remoteSource.GetOperationsCallbackApi();
                _coordinationModelService = new CoordinationModelService(_dataSource, _logger);

                _fileSearcher = new IfcFileSearcher(_dataSource, _coordinationModelService);
                _solidStorageFactory = new BimSolidStorageFactory(_dataSource, _fileStorage, true, _logger);
                _fileProcessorFactory = new FileProcessorFactory(_dataSource,
                                                                _fileStorage,
                                                                _fileSearcher,
                                                                _logger,
                                                                new BimParserFactory(),
                                                                _solidStorageFactory);
            }

            // GetAwaiter().GetResult() blocks this callback until initialisation finishes and
            // rethrows the original exception rather than an AggregateException, so a
            // TransportException reaches the first catch clause directly.
            InitContextAsync().GetAwaiter().GetResult();
            ConnectionStateMessage?.Invoke(this, "Success connection to database: " + _credentials.GetConnectionString() + "/" + _credentials.DatabaseName);
        }
        catch (TransportException te)
        {
            // Transport failures are passed on as a lost connection. Any other failure is shown to
            // the host and forces the source offline.
            _logger.Error(te);
            _remoteSource.ConnectionLost(te);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            ConnectionStateMessage?.Invoke(this, ex.Message);
            _remoteSource.ForceOffline(ex);
        }
    }

    public void Disconnected(Exception exception)
    {
        // A null exception produces no log entry and no message.
        if (exception == null) return;
        _logger.Error(exception);
        ConnectionStateMessage?.Invoke(this, exception.Message);
    }

    /// <summary>
    /// The service settings are a local file (the one the settings reader reads), so a count set
    /// before the first connect is kept and read by the next connect.
    /// </summary>
    public void SetThreadsCount(int count)
    {
        var settingsProvider = new ServiceSettingsProvider(new SettingsFilenameProvider());
        var serviceSettings = settingsProvider.GetSettings();
        serviceSettings.ThreadsCount = count;
        // A count of 0 stores Auto, for example 0 gives Auto and 4
        // gives Custom with 4 threads.
        serviceSettings.ThreadCountType = count == 0 ? ThreadCountType.Auto : ThreadCountType.Custom;
        settingsProvider.SaveSettings(serviceSettings);
    }

    /// <summary>
    /// Returns -1 until a connection has created the settings reader. After that it reads the
    /// stored file, which may differ from the running queue until the next connect.
    /// </summary>
    public int GetThreadsCount()
    {
        if (_settingsReader == null) return -1;
        return _settingsReader.ReadServiceSettings().ThreadsCount;
    }

    public int GetCollisionDetectorThreadsCount()
    {
        if (_settingsReader == null) return -1;
        return _settingsReader.ReadServiceSettings().CollisionDetectorThreadsCount;
    }

    public void SetCollisionDetectorThreadsCount(int count)
    {
        var settingsProvider = new ServiceSettingsProvider(new SettingsFilenameProvider());
        var serviceSettings = settingsProvider.GetSettings();
        serviceSettings.CollisionDetectorThreadsCount = count;
        serviceSettings.CollisionDetectorThreadCountType = count == 0 ? ThreadCountType.Auto : ThreadCountType.Custom;
        settingsProvider.SaveSettings(serviceSettings);
    }

    /// <summary>
    /// The new config replaces the stored one as a whole. It is read on the next connect, when
    /// InitContextAsync passes the service settings to ExternalQueueService.TryCreateAsync and to
    /// the processing context.
    /// </summary>
    public void SetRabbitMqConnection(string hostname, int port, string username, string password)
    {
        var settingsProvider = new ServiceSettingsProvider(new SettingsFilenameProvider());
        var serviceSettings = settingsProvider.GetSettings();
        serviceSettings.RabbitMqConnectionParams = new BimRabbitMqConfig(hostname,port,username, password);
        settingsProvider.SaveSettings(serviceSettings);
    }

    private async Task InitContextAsync()
    {
        // The server metadata is checked first, so a failing check stops initialisation before any
        // service or command is created.
        _metadataChecker.CheckMetadata(_remoteSource.GetMetadata(0));
        _settingsReader = new SettingsReader(_dataSource, new ServiceSettingsProvider(new SettingsFilenameProvider()));
        // The settings are read again for each consumer, so both see the file as it stands at
        // connect time.
        _externalQueueService = await ExternalQueueService.TryCreateAsync(_remoteSource, _settingsReader.ReadServiceSettings(), _credentials.DatabaseName);
        // Initialize must run before the lines below, which read OperationsManager and the queues
        // from the context.
        _processingContext.Initialize(_dbInfo, _settingsReader.ReadServiceSettings(), _dataSource, _fileStorage, _coordinationModelService,
            _bimOperationsCallback, _remoteSource);
        _modelMetadataUpdater = new ModelMetadataUpdaterProxy(_processingContext.OperationsManager,
                                                                _dataSource,
                                                                _fileStorage,
                                                                _coordinationModelService,
                                                                _logger);
        var bimProcess = new BimProcess(_logger,
                                        _processingContext.OperationsManager,
                                        _processingContext.ProcessingQueue,
                                        _fileProcessorFactory,
                                        _fileSearcher,
                                        _modelMetadataUpdater);
        var changeProcessProxy = new ChangeProcessProxy(_dataSource, _coordinationModelService, bimProcess, _processingContext.CollisionDetectorQueue, _processingContext.BimModelCheckerQueue);
        _fileProcessingService = new FileProcessingService(_dataSource);
        var repeatProcessingService = new RepeatProcessingService(changeProcessProxy, _dataSource, _fileSearcher);
        var manager = new BimServerManager.BimServerManager(_processingContext.OperationsManager, repeatProcessingService, _processingContext.ProcessingQueue, _processingContext.CollisionDetectorQueue, _processingContext.BimModelCheckerQueue);
        var externalTasksListenerContainer =
            new ExternalTasksListenersContainer(repeatProcessingService, changeProcessProxy, _processingContext, manager, _modelMetadataUpdater, _coordinationModelService, manager);

        // The same RepeatProcessingService serves as both the file-operation handler and the
        // rebuild handler. The collision-detector and model-checker queues are registered as the
        // detector and checker services, and manager as the operations manager.
        var commandService = new ServerCommandsService(_remoteSource.GetRemoteCommandsApi(),
            manager, repeatProcessingService, repeatProcessingService,
            _settingsReader,
            _modelMetadataUpdater,
            _processingContext.CollisionDetectorQueue,
            _processingContext.BimModelCheckerQueue,
            _coordinationModelService,
            externalTasksListenerContainer);
        commandService.RegisterCommands();

        // Each extension is stripped of its dot, so ".ifc" becomes "ifc". It is registered for
        // pilot.bim.file.process only when it is not already mapped to that processor, so repeated
        // connects skip the async registration.
        foreach (var fileExt in RulesManager.SupportedFileExtensions)
        {
            var fe = fileExt.Replace(".", string.Empty);
            if (_settingsReader.GetFileProcessor(fe) != "pilot.bim.file.process")
                await _settingsReader.RegisterFileProcessorAsync(fe, "pilot.bim.file.process");
        }
        
        // Subscribing comes last, after every command handler is registered and the listener
        // container exists.
        if (_externalQueueService != null)
            await _externalQueueService.SubscribeToExternalQueuesAsync(externalTasksListenerContainer);
        
    }

    /// <summary>
    /// Only the two services built per connection are released here; the processing context, client
    /// and RemoteSource are released by Stop.
    /// </summary>
    public void Dispose()
    {
        _fileProcessingService?.Dispose();
        _externalQueueService?.Dispose();
    }
}
