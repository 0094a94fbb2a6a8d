/*
 * IContextWrapper joins the context, credentials and exception-listener roles in one interface. It
 * adds getters for the services the client uses: data, sync state, extensions, settings,
 * navigation, messages, license, sorting, uniqueness and numerator checks, task types,
 * available-for-me ids, archive and local cache paths, and local cache cleaning. Listeners for
 * data, messages and exceptions are attached and removed through matching Register and Unregister
 * pairs, with the same instance passed to both.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;
using Welletec.Pilot.ClientCore.ObjectCard.UniquenessVerification;
using ClientFeatures = Welletec.Pilot.Common.ClientFeatures;

namespace Welletec.Pilot.ClientCore
{
    public interface IContextWrapper : IContext, IFileContext, ICredentialsProvider, IExceptionListener
    {
        string GetArchiveFolder();
        IDataProvider GetDataProvider();
        ISyncStateProvider GetSyncStateProvider();
        IExtensionsService GetExtensionsService();
        /// <summary>
        /// Unlike the other getters, this one takes a thread dispatcher that is used to build the
        /// connection listener.
        /// </summary>
        IDispatchingConnectionListener GetConnectionListener(IContextThreadDispatcher dispatcher);
        void RegisterDataProviderListener(IDataProviderListener listener);
        void UnregisterDataProviderListener(IDataProviderListener listener);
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
