/*
 * Gathers the services that a client context hands out on top of IContext, credentials and
 * exception listening. These cover data, sync state, extensions, change processing, subscriptions,
 * messages, settings, navigation, licensing, sorting, uniqueness and numerator checks, and the
 * local cache. Listeners for data, messages and exceptions are added and removed through matched
 * Register/Unregister pairs, so a listener should be unregistered with the same instance it was
 * registered with. Most services come from Get methods; sorting, uniqueness, numerator and
 * task-type services are properties.
 */
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IContextWrapper : IContext, ICredentialsProvider, IExceptionListener
    {
        string GetArchiveFolder();
        IDataProvider GetDataProvider();
        ISyncStateProvider GetSyncStateProvider();
        IExtensionsService GetExtensionsService();
        IChangeProcessor GetChangeProcessor();
        ISubscriptionManager GetSubscriptionManager();
        /// <summary>
        /// Takes the dispatcher that the returned connection listener is to work with. The result
        /// is disposable, so whoever receives it is responsible for disposing it.
        /// </summary>
        IDisposableConnectionListener GetConnectionListener(IContextThreadDispatcher dispatcher);
        void RegisterDataProviderListener(IDataProviderListener listener);
        void UnregisterDataProviderListener(IDataProviderListener listener);
        void Dispose();

        void RegisterMessagesProviderListener(IMessagesProviderListener listener);
        void UnregisterMessagesProviderListener(IMessagesProviderListener listener);
        INodeSortingService SortingService { get; }
        IRemoteLicense GetRemoteLicense();
        void RegisterExceptionListener(IExceptionListener listener);
        void UnregisterExceptionListener(IExceptionListener listener);
        ClientFeatures GetClientFeatures();
        ISettingsProvider GetSettingsProvider();
        INavigationProvider GetNavigationProvider();
        string GetLocalCachePath();
        IUniquenessCheckService UniquenessCheckService { get; }
        INumeratorsAppliedVerificationService NumeratorsAppliedVerificationService { get; }
        IMessagesProvider GetMessagesProvider();
        ITaskTypesService TaskTypesService { get; }
        IAvailableForMeProvider GetAvailableForMeProvider();
        ILocalCacheCleaner GetLocalCacheCleanQueue();
    }
}
