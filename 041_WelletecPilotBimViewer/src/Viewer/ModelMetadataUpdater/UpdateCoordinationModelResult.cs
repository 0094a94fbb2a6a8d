/*
 * Immutable outcome of a metadata update: a success flag plus an optional message.
 * default(UpdateCoordinationModelResult) reads as unsuccessful with a null message.
 */
using Welletec.Pilot.BimViewer.Properties;

namespace Welletec.Pilot.BimViewer.Viewer.ModelMetadataUpdater
{
    public struct UpdateCoordinationModelResult
    {
        public bool IsSuccessful { get; }
        public string ExceptionMessage { get; }

        public UpdateCoordinationModelResult(bool isSuccessful)
        {
            IsSuccessful = isSuccessful;
            ExceptionMessage = null;
        }

        public UpdateCoordinationModelResult(bool isSuccessful, System.Exception ex)
        {
            IsSuccessful = isSuccessful;
            // With an exception, the message is the localized failure text, a colon and
            // ex.Message; with a null exception, it is the failure text alone.
            ExceptionMessage = (ex != null) ? Resources.ModelMetadataUpdatingIsUnsuccessful + ": " + ex.Message : Resources.ModelMetadataUpdatingIsUnsuccessful;
        }

        public UpdateCoordinationModelResult(bool isSuccessful, string exMessage)
        {
            IsSuccessful = isSuccessful;
            ExceptionMessage = exMessage;
        }
    }
}
