/*
 * Downloads the extension file named by the specification, using a file load operation from the
 * pipeline context's factory, and retries until the download completes or the install is
 * cancelled. Install calls TryDownload repeatedly. Each attempt creates a fresh operation and
 * blocks on an event that the operation's Completed handler sets. Uninstall delegates to Finish,
 * whose body is empty.
 */
using System;
using System.Threading;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.ClientHost;

namespace Welletec.Pilot.Client.Extensions
{
    class DownloadAction : IExtensionInstallAction
    {
        private readonly IPipelineContext _context;
        private readonly ExtensionSpecification _spec;
        /// <summary>
        /// Operation of the latest attempt; it is replaced on each retry and read by the completion
        /// handler.
        /// </summary>
        private IFileLoadOperation _operation;

        public DownloadAction(IPipelineContext context, ExtensionSpecification spec)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (spec == null)
                throw new ArgumentNullException("spec");

            _context = context;
            _spec = spec;
        }

        /// <summary>
        /// Retries every 5 seconds until a download completes or the token is cancelled.
        /// Cancellation ends it without an exception, so the pipeline sees a normal return and
        /// checks the token itself.
        /// </summary>
        public void Install(CancellationToken ct)
        {
            var retryDelay = TimeSpan.FromSeconds(5);
            while (true)
            {
                if (TryDownload(ct))
                    return;
                if (ct.IsCancellationRequested)
                    return;
                Thread.Sleep(retryDelay);
            }
        }

        public void Uninstall(CancellationToken ct)
        {
            Finish(ct);
        }

        bool TryDownload(CancellationToken ct)
        {
            // A missing file throws instead of retrying, so the pipeline rolls back the earlier
            // actions.
            if (_spec.File == null)
                throw new PluginLoadException("File not found");

            using (var ev = new AutoResetEvent(false))
            {
                var succeed = false;
                var loadFactory = _context.ContextWrapper.GetFileLoadOperationFactory();
                _operation = loadFactory.Create(_spec.File);
                EventHandler<FileLoadOperationCompletedEventArgs> completedEventHandler = (o, e) =>
                {
                    succeed = _operation.State == FileLoadOperationState.Completed;
                    ev.Set();
                };
                _operation.Completed += completedEventHandler;
                _operation.Start();
                // Polls in 100 ms slices so cancellation is noticed while the load runs. After
                // Cancel the loop stops without waiting for Completed, so succeed stays false
                // unless the handler has already run.
                while (!ev.WaitOne(TimeSpan.FromMilliseconds(100)))
                {
                    if (ct.IsCancellationRequested)
                    {
                        _operation.Cancel();
                        break;
                    }
                }
                _operation.Completed -= completedEventHandler;
                return succeed;
            }
        }

        public void Finish(CancellationToken ct)
        {

        }
    }
}
