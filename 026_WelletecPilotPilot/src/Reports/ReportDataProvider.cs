/*
 * Sets up the client services that a ReportContextImpl reads data through: a ThreadDispatcher, a
 * connection listener bound to that dispatcher, and the context's projections repository. These
 * are exposed as read-only properties. Disposing the provider disposes only the dispatcher.
 */
using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Services.ChangeProcessorService;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;
using IContextWrapper = Welletec.Pilot.ProjectionsRepository.IContextWrapper;

namespace Welletec.Pilot.Pilot.Reports
{
    class ReportDataProvider : IDisposable
    {
        private readonly IContextWrapper _context;
        private readonly ThreadDispatcher _dispatcher;
        private readonly IProjectionsRepository _repository;

        public ReportDataProvider(IContextWrapper context)
        {
            _context = context;
            _dispatcher = new ThreadDispatcher(context, 9);
            // The listener is created against this provider's own dispatcher, so its work runs on
            // that dispatcher.
            ConnectionListener = context.GetConnectionListener(_dispatcher);
            _context.GetDataProvider();
            var sdkChangeProcessor = new SdkChangeProcessor(context.GetExtensionsService(), _context.GetFileStorage(), _dispatcher);
            _repository = context.GetRepository();
        }

        public ThreadDispatcher Dispatcher => _dispatcher;

        public IConnectionListener ConnectionListener { get; }

        public IProjectionsRepository Repository => _repository;

        public void Dispose()
        {
            _dispatcher.Dispose();
        }
    }
}
