/*
 * Checks a coordination model's attributes for staleness and, when stale, asks the BIM server to
 * refresh that model's metadata through a command proxy obtained from the repository. Success and
 * failure both come back as an UpdateCoordinationModelResult, and exceptions from the server call
 * are caught rather than thrown to the caller.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer
{
    internal class CoordinationModelUpdater : ICoordinationModelUpdater
    {
        private readonly IObjectsRepository _repository;

        public CoordinationModelUpdater(IObjectsRepository repository)
        {
            _repository = repository;
        }

        public bool IsOutdated(IDataObject coordinationModel)
        {
            return coordinationModel.Attributes.IsModelOutdated();
        }

        public UpdateCoordinationModelResult TryUpdateCoordinationModelIfNeeded(IDataObject coordinationModel)
        {
            if (IsOutdated(coordinationModel))
            {
                return UpdateModelMetadata(coordinationModel.Id);
            }

            // A model that is not outdated counts as a success without contacting the server.
            return new UpdateCoordinationModelResult(true);
        }

        public UpdateCoordinationModelResult UpdateModelMetadata(Guid coordinationModelId)
        {
            try
            {
                var proxy = _repository.GetServerCommandProxy<IModelMetadataUpdater>(Constants.BimServerName);
                proxy.UpdateModelMetadata(coordinationModelId);
                return new UpdateCoordinationModelResult(true);
            }
            catch (Exception e)
            {
                // An AggregateException is unwrapped to its innermost cause, so the message
                // reports the real failure.
                if (e is AggregateException)
                {
                    e = e.GetBaseException();
                }
                return new UpdateCoordinationModelResult(false, e);
            }
        }
    }

    public struct UpdateCoordinationModelResult
    {
        public bool IsSuccessful { get; }
        public string ExceptionMessage { get; }

        public UpdateCoordinationModelResult(bool isSuccessful, Exception ex = null)
        {
            IsSuccessful = isSuccessful;
            // The message is filled even on success; with an exception message "timeout" it
            // becomes the resource text followed by ": timeout".
            ExceptionMessage = ex != null ? Resources.ModelMetadataUpdatingIsUnsuccessful + ": " + ex.Message : Resources.ModelMetadataUpdatingIsUnsuccessful;
        }
    }
}
