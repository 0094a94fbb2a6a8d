/*
 * Runs one extension's installation as a chain of actions, choosing each next action with the
 * supplied function, and rolls the chain back on failure. Install stores the specification;
 * ExecuteNext then asks for the action that follows the previous one, runs it with the shared
 * cancellation token and pushes it onto a stack of completed actions. A failure or a cancellation
 * stops the chain. Uninstall and Dispose both cancel the token and pop the stack, calling
 * Uninstall or Finish on each action in reverse order.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Welletec.Pilot.PluginLoader.ClientHost;
using log4net;

namespace Welletec.Pilot.Client.Extensions
{
    class Pipeline : IPipeline
    {
        /// <summary>
        /// Cancelled by Uninstall or Dispose to stop the running action and the chain; it is never
        /// recreated.
        /// </summary>
        readonly CancellationTokenSource _cts;

        public string InstalledFolder { get { return _spec.InstalledFolder; } }

        /// <summary>
        /// Holds only actions whose Install returned, most recent on top, so rollback undoes them
        /// in reverse order; the failing action itself is never pushed.
        /// </summary>
        readonly ConcurrentStack<IExtensionInstallAction> _executed = new ConcurrentStack<IExtensionInstallAction>();

        private readonly IPipelineContext _context;
        private readonly GetNextAction _getNextAction;
        private ExtensionSpecification _spec;
        /// <summary>
        /// Set when an action throws, so that Install skips the success log.
        /// </summary>
        private bool _installationException = false;
        /// <summary>
        /// Last title sent to the notifier, so the same loading notice is not repeated for every
        /// step.
        /// </summary>
        private string _notifiedTitle = null;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(Pipeline));

        internal Pipeline(IPipelineContext context, GetNextAction getNextAction)
        {
            _context = context;
            _getNextAction = getNextAction;
            _cts = new CancellationTokenSource();
        }

        public void Install(ExtensionSpecification spec)
        {
            // The specification must be set before ExecuteNext, since every step and the notifier
            // read it.
            _spec = spec;
            ExecuteNext(null);
            if (!_installationException)
            {
                // Falls back to a fixed label for the log line when no title is set.
                var title = string.IsNullOrEmpty(_spec.Title)
                   ? "debug extension"
                   : _spec.Title;
                Logger.Info("Extension - " + title + " - installed");
            }
        }

        /// <summary>
        /// Recurses once per action, so the chain length bounds the call depth.
        /// </summary>
        void ExecuteNext(IExtensionInstallAction previous)
        {
            var next = _getNextAction(previous, _context, _spec);
            if (next == null)
                return;

            NotifyLoading();

            try
            {
                next.Install(_cts.Token);
                _executed.Push(next);
            }
            catch (Exception ex)
            {
                Logger.Error("extension install", ex);
                // Uninstall cancels the token, so the cancellation state is captured first; the
                // error is reported only when the failure did not follow an earlier cancellation.
                var cancelledBefore = _cts.IsCancellationRequested;
                Uninstall();
                if (!cancelledBefore)
                    _context.ExceptionListener.HandleError(new PluginLoadException(ex));
                _installationException = true;
                return;
            }

            // After a cancellation the chain stops even if the action returned normally, as
            // DownloadAction does when it is cancelled.
            if (_cts.IsCancellationRequested)
                return;

            ExecuteNext(next);
        }

        private void NotifyLoading()
        {
            // Example: with no title and an InstalledFolder of C:\ext\Foo\, trimming the trailing
            // separator gives Foo; with neither set, nothing is sent.
            var title = !string.IsNullOrEmpty(_spec.Title)
                ? _spec.Title
                : System.IO.Path.GetFileName(_spec.InstalledFolder?.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
            if (string.IsNullOrEmpty(title) || title == _notifiedTitle)
                return;

            _notifiedTitle = title;
            _context.ExtensionNotifier?.Loading(title);
        }

        public void Uninstall()
        {
            _cts.Cancel();
            var cts = new CancellationTokenSource();
            // Stops at the first failing Uninstall after reporting it, which leaves any older
            // actions on the stack.
            while (true)
            {
                if (!_executed.TryPop(out var action) || cts.IsCancellationRequested)
                    break;
                try
                {
                    action.Uninstall(cts.Token);
                }
                catch (Exception ex)
                {
                    Logger.Error("extension uninstall", ex);
                    _context.ExceptionListener.HandleError(new PluginLoadException(ex));
                    break;
                }
            }

        }

        /// <summary>
        /// Same unwinding as Uninstall but calls Finish; after a complete Uninstall the stack is
        /// empty, so only the cancellation happens.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            var cts = new CancellationTokenSource();
            while (true)
            {
                if (!_executed.TryPop(out var action) || cts.IsCancellationRequested)
                    break;
                try
                {
                    action.Finish(cts.Token);
                }
                catch (Exception ex)
                {
                    Logger.Error("extension uninstall", ex);
                    _context.ExceptionListener.HandleError(new PluginLoadException(ex));
                    break;
                }
            }

        }
    }
}
