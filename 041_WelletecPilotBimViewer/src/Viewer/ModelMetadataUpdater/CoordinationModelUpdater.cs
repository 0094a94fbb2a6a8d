/*
 * Runs a server-side metadata update for a coordination model and turns its completion into an
 * awaitable result. Each call gets a fresh operation id mapped to a TaskCompletionSource.
 * OperationWatcher polls that id and calls back into this class as its listener, and the complete
 * or error callback removes the entry and completes the task. Exceptions thrown while starting the
 * command come back as an unsuccessful result rather than propagating.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Tools;
using IContextThreadDispatcher = Welletec.Pilot.BimViewer.Controls.Tools.IContextThreadDispatcher;

namespace Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater
{
    class CoordinationModelUpdater : ICoordinationModelUpdater, IOperationsListener
    {
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<UpdateCoordinationModelResult>> _operationsToTask = new ConcurrentDictionary<Guid, TaskCompletionSource<UpdateCoordinationModelResult>>();
        private readonly IObjectsRepository _repository;
        private readonly OperationWatcher _operationWatcher;

        public CoordinationModelUpdater(IObjectsRepository repository, IContextThreadDispatcher dialogServiceDispatcher)
        {
            _repository = repository;
            _operationWatcher = new OperationWatcher(_repository, this, dialogServiceDispatcher);
        }

        public bool IsOutdated(IDataObject coordinationModel)
        {
            return coordinationModel.Attributes.IsModelOutdated();
        }

        public async Task<UpdateCoordinationModelResult> TryUpdateCoordinationModelIfNeededAsync(IDataObject coordinationModel)
        {
            // A model that is not outdated returns success at once without contacting the server.
            return IsOutdated(coordinationModel) ? await UpdateModelMetadataAsync(coordinationModel.Id) : new UpdateCoordinationModelResult(true);
        }

        public async Task<UpdateCoordinationModelResult> UpdateModelMetadataAsync(Guid coordinationModelId)
        {
            try
            {
            var operationId = System.Guid.NewGuid();
            // Continuations run asynchronously, so the awaiting caller doesn't resume inside the
            // watcher callback that calls SetResult.
            var tcs = new TaskCompletionSource<UpdateCoordinationModelResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Registered and subscribed before the command is sent, so a completion seen on the
            // first poll already finds its entry.
            _operationsToTask.TryAdd(operationId, tcs);
            _operationWatcher.Subscribe(operationId);
            await ProcessingServerCommands.UpdateModelMetadataAsync(_repository, coordinationModelId, operationId);
            // Asks the watcher for a status refresh right after the command is sent.
            _operationWatcher.OnServerOperationsChanged();
            return await tcs.Task;
            }
            catch (Exception e)
            {
                if (e is AggregateException)
                {
                    // Unwraps to the innermost exception so the result message shows the
                    // underlying cause.
                    e = e.GetBaseException();
                }
               
                return new UpdateCoordinationModelResult(false, e);
            }
        }

        public void OnMetadataUpdateOperationStarted(Guid operationId){}


        public void OnMetadataUpdateOperationComplete(Guid modelPartId)
        {
            // TryRemove lets each task complete at most once; ids that are not in the dictionary
            // are ignored.
            if (_operationsToTask.TryRemove(modelPartId, out var tcs))
            {
                tcs.SetResult(new UpdateCoordinationModelResult(true));
            }
        }

        public void OnMetadataUpdateOperationError(Guid modelPartId, string error)
        {
            if (_operationsToTask.TryRemove(modelPartId, out var tcs))
            {
                // The server's error text is passed through as is, without the localized prefix
                // that the exception constructor adds.
                tcs.SetResult(new UpdateCoordinationModelResult(false, error));
            }
        }
    }
}
