using System;
using System.IO;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Indexing;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Builds the client's data provider over the local and remote storage, with the search
    /// indexes of the cache (objects and messages, in folders beside the storage file), and
    /// hands its events to the subscription manager and to the listener set later.
    /// </summary>
    class DataProviderWrapper : IDataProviderWrapper
    {
        private readonly NullableDataProviderListener _dataProviderListener = new NullableDataProviderListener();
        private readonly NullableExceptionListener _exceptionListener = new NullableExceptionListener();
        private readonly LocalSearchIndexUpdater _searchIndexUpdater;
        private readonly DataProvider _dataProvider;

        public DataProviderWrapper(ILocalStorage localStorage, IRemoteStorage remoteStorage, string storageFileName,
            IChangesetUploadQueue changesetUploadQueue, ISettingsUploadQueue settingsUploadQueue, IInvalidVersionRestorer invalidVersionRestorer,
            ISyncStateProvider syncStateProvider, IAutomationServiceProvider automationServiceProvider, IRemoteObjectLoader remoteObjectLoader,
            IUploadProgressListener uploadProgressListener, IFileStorage fileStorage, ISubscriptionManager subscriptionManager,
            ILocalCacheCleaner localFilesCleaner, IIndexingMessageStorageReader messageStorageReader)
        {
            var listeners = new DataProviderListenerAggregator();
            listeners.AddListener(subscriptionManager);
            listeners.AddListener(_dataProviderListener);

            var folder = Path.GetDirectoryName(storageFileName) ?? ".";
            var name = Path.GetFileNameWithoutExtension(storageFileName);
            _searchIndexUpdater = new LocalSearchIndexUpdater(localStorage, messageStorageReader, _exceptionListener);
            _dataProvider = new DataProvider(localStorage, remoteStorage, changesetUploadQueue, settingsUploadQueue, invalidVersionRestorer,
                syncStateProvider, automationServiceProvider, remoteObjectLoader, uploadProgressListener, fileStorage, _searchIndexUpdater,
                listeners, _exceptionListener);
            _searchIndexUpdater.Open(Path.Combine(folder, name + ".index"), Path.Combine(folder, name + ".messages.index"), _dataProvider.TypesCache);
        }

        public void Start()
        {
            _dataProvider.Start();
        }

        public IDataProvider DataProvider => _dataProvider;

        public IRemoteStorageListener RemoteStorageListener => _dataProvider;

        public IDataProviderListener DataProviderListener
        {
            set { _dataProviderListener.Listener = value; }
        }

        public IExceptionListener ExceptionListener
        {
            set { _exceptionListener.Listener = value; }
        }

        public IMessageSearchIndex MessageSearchIndex => _searchIndexUpdater.MessageSearchIndex;

        public ILocalSearchIndexUpdater LocalSearchIndexUpdater => _searchIndexUpdater;

        public void Dispose()
        {
            _dataProvider.Dispose();
            _searchIndexUpdater.Dispose();
        }
    }
}
