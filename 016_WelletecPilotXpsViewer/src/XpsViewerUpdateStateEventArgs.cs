/*
 * Carries one updater state change to subscribers, with an optional error text and a progress
 * value that stays 0 unless the progress constructor is used.
 */
using System;
using System.ServiceModel;
using Welletec.Pilot.XpsViewer.Properties;

namespace Welletec.Pilot.XpsViewer
{
    public class XpsViewerUpdateStateEventArgs : EventArgs
    {
        public XpsViewerUpdateState State { get; private set; }

        public string ErrorMessage { get; private set; }

        public int Progress { get; private set; }

        public XpsViewerUpdateStateEventArgs(XpsViewerUpdateState state)
        {
            State = state;
            ErrorMessage = string.Empty;
        }

        public XpsViewerUpdateStateEventArgs(XpsViewerUpdateState state, string errorMessage)
        {
            State = state;
            ErrorMessage = errorMessage;
        }

        public XpsViewerUpdateStateEventArgs(XpsViewerUpdateState state, Exception exception)
        {
            State = state;
            // An EndpointNotFoundException gets a dedicated resource message and nothing more. Any
            // other exception is described by a resource prefix, a space and its own Message, so
            // the exception must be non-null.
            if (exception is EndpointNotFoundException)
            {
                ErrorMessage = Resources.PilotUpdaterNotInstalledOrStopped;
                return;
            }
            ErrorMessage = Resources.PilotUpdaterUnableToPerformUpdate + " " + exception.Message;
        }

        public XpsViewerUpdateStateEventArgs(XpsViewerUpdateState state, int progress) : this(state)
        {
            Progress = progress;
        }
    }
}
