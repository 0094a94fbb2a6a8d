using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using  Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// URL handler configuration linked to <c>IConfiguration</c>
    /// </summary>
    internal class UrlHandlerConfiguration : IUrlHandlerConfiguration, IStartupInitializable, IDisposable
    {
        private readonly IConfiguration _settings;
        /// <summary>
        /// Guards replacing the handler parameters against concurrent reads.
        /// </summary>
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public UrlHandlerConfiguration(IConfiguration settings)
        {
            _settings = settings;
        }

        /// <summary> This operation will be called of server startup </summary>
        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary> Returns current URL handler link parameters </summary>
        public IEnumerable<IUrlHandler> GetUrlHandlers()
        {
            _locker.EnterReadLock();
            try
            {
                // The lock covers reading the reference only; enumeration by the caller happens
                // after the lock is released.
                return _settings.Configuration.UrlHandlerServiceParameters.UrlHandlers;
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        /// <summary> Update URL handler parameters </summary>
        /// <param name="urlHandlerParameters">URL handler link parameters</param>
        public void SetUrlHandlerParameters(UrlHandlerServiceParameters urlHandlerParameters)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.UrlHandlerServiceParameters = urlHandlerParameters;
                // Saved while the write lock is held, so readers wait for the database write too.
                _settings.Save();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }


        /// <summary>
        /// The lock is disposed while calls may still be in flight; dispose only after use has
        /// stopped.
        /// </summary>
        public void Dispose()
        {
            _locker.Dispose();
        }
    }
}
