/*
 * Tracks server operations by id and reports their status to a listener. The constructor registers
 * this instance for IBimOperationsCallback custom notifications on the repository and wraps the
 * refresh routine in a debounce dispatcher. OnServerOperationsChanged triggers that dispatcher.
 * The refresh asks the BIM server for each subscribed operation, calls the listener's started,
 * complete or error method, and drops finished ids from the active set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using log4net;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;

namespace Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater
{
    class OperationWatcher : IBimOperationsCallback
    {
        private readonly IObjectsRepository _repository;
        private readonly IOperationsListener _listener;
        private readonly DebounceDispatcher _debounceDispatcher;
        /// <summary>
        /// Concurrent set of operation ids still awaiting a final status; Subscribe adds to it and
        /// UnSubscribe removes from it.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _activeOperations = new ConcurrentHashSet<Guid>();
        private readonly ILog _logger = LogManager.GetLogger(typeof(OperationWatcher));


        public OperationWatcher(IObjectsRepository repository, IOperationsListener listener,
            IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _listener = listener;
            _repository.SubscribeCustomNotifications<IBimOperationsCallback>(nameof(IBimOperationsCallback), this);
            // Refresh requests go through a DebounceDispatcher built with 500 ms and 3 s intervals
            // instead of calling the refresh directly.
            _debounceDispatcher = new DebounceDispatcher(TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(3),
                () => ActualizeOperationStateAsync());
        }

        private async Task ActualizeOperationStateAsync()
        {
            try
            {
                // Iterates a snapshot, so UnSubscribe calls inside the loop don't change the set
                // being enumerated.
                foreach (var operationId in _activeOperations.ToList())
                {
                    var operation = await GetServerOperationAsync(operationId);
                    // A null operation is skipped and stays subscribed, so it is queried again on
                    // the next refresh.
                    if (operation != null)
                    {
                        // An InProgress operation is reported as started on every refresh and
                        // stays active.
                        if (operation.Status == ServerOperationStatus.InProgress)
                        {
                            _listener.OnMetadataUpdateOperationStarted(operationId);
                        }

                        if (operation.Status == ServerOperationStatus.Complete)
                        {
                            _listener.OnMetadataUpdateOperationComplete(operationId);
                            // Complete and Error are final: after the listener is notified, the id
                            // leaves the set so later refreshes skip it.
                            UnSubscribe(operationId);
                        }

                        if (operation.Status == ServerOperationStatus.Error)
                        {
                            _listener.OnMetadataUpdateOperationError(operationId, operation.Error);
                            UnSubscribe(operationId);
                        }
                    }
                }   
            }
            catch (Exception exception)
            {
                // Any failure, including one from the server proxy, is logged and ends this pass;
                // operations after it in the snapshot wait for the next refresh.
                _logger.Error(exception);
            }
        }

        private Task<ServerOperation> GetServerOperationAsync(Guid operationId)
        {
            // Resolves the proxy by the BIM server name on every call.
            var manager = _repository.GetServerCommandProxy<IBimOperationsManager>(BimConverters.Core.Constants.BimServerName);
            return manager.GetOperation(operationId);
        }

        public void Subscribe(Guid operationId)
        {
            _activeOperations.TryAdd(operationId);
        }

        public void UnSubscribe(Guid operationId)
        {
            _activeOperations.TryRemove(operationId);
        }

        public void OnServerOperationsChanged()
        {
            // Also called by CoordinationModelUpdater right after it sends a command.
            _debounceDispatcher.ExecuteWithRetryOnTimeout();
        }
    }
}
