/*
 * Internal disposable bundle that exposes a data provider together with its remote storage
 * listener, message search index and local search index updater. The data provider and exception
 * listeners are set-only, and Start begins its work.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Search;

namespace Welletec.Pilot.LocalStorage
{
    interface IDataProviderWrapper : IDisposable
    {
        void Start();
        IDataProvider DataProvider { get; }
        IRemoteStorageListener RemoteStorageListener { get; }
        IDataProviderListener DataProviderListener { set; }
        IExceptionListener ExceptionListener { set; }
        IMessageSearchIndex MessageSearchIndex { get; }
        ILocalSearchIndexUpdater LocalSearchIndexUpdater { get; }
    }
}
