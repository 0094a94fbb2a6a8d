/*
 * Reads and replaces the URL handler settings kept in a shared IConfiguration, guarding them with
 * a reader-writer lock. Replacing the settings also saves the whole configuration while the write
 * lock is held, so readers wait until the save returns. InitializeAsync does no work here.
 */
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Config
{
    class UrlHandlerConfiguration : IUrlHandlerConfiguration, IStartupInitializable
    {
        private readonly IConfiguration _settings;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public UrlHandlerConfiguration(IConfiguration settings)
        {
            _settings = settings;
        }

        public System.Threading.Tasks.Task InitializeAsync()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public IEnumerable<IUrlHandler> GetUrlHandlers()
        {
            _locker.EnterReadLock();
            try
            {
                // Returns the stored collection itself. Callers enumerate it after the read lock
                // is released, so the lock only covers fetching the reference.
                return _settings.Configuration.UrlHandlerServiceParameters.UrlHandlers;
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        public void SetUrlHandlerParameters(UrlHandlerServiceParameters urlHandlerParameters)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.UrlHandlerServiceParameters = urlHandlerParameters;
                // If Save throws, the new parameters stay in memory, and the finally block still
                // releases the lock.
                _settings.Save();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        public void Dispose()
        {
            // Disposes only the lock, because the IConfiguration is not owned here.
            _locker.Dispose();
        }
    }
}
