/*
 * Translates updater callbacks into a single XpsViewerUpdaterStateChanged event, so a subscriber
 * sees each update phase as one XpsViewerUpdateStateEventArgs with a state value. Each method
 * builds the args with the matching state and raises the event. With no subscribers, the
 * null-conditional call does nothing.
 */
using System;

namespace Welletec.Pilot.XpsViewer
{
    internal class XpsViewerUpdateListener : IXpsViewerUpdateListener
    {
        public event EventHandler<XpsViewerUpdateStateEventArgs> XpsViewerUpdaterStateChanged;

        public void XpsViewerIsUpToDate()
        {
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.UpToDate));
        }

        public void NewReleaseAvailable()
        {
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.NewReleaseAvailable));
        }

        public void NewBetaAvailable()
        {
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.NewBetaAvailable));
        }

        public void DownloadError(Exception exception)
        {
            // Reports DownloadError through the one-argument constructor, so ErrorMessage is an
            // empty string.
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.DownloadError));
        }

        public void DownloadStarted()
        {
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.DownloadStarted));
        }

        public void DownloadFinished()
        {
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.DownloadFinished));
        }

        public void DownloadInProgress(int progress)
        {
            // The progress constructor chains to the state-only one, so ErrorMessage stays empty
            // alongside the number.
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.DownloadInProgress, progress));
        }

        public void DownloadUpdateError(string errorMessage)
        {
            // Same DownloadError state, but the caller's text becomes ErrorMessage as given.
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.DownloadError, errorMessage));
        }

        public void XpsViewerUpdateError(Exception exception)
        {
            // Also DownloadError, but here the exception constructor turns the exception into a
            // resource-based message.
            XpsViewerUpdaterStateChanged?.Invoke(this, new XpsViewerUpdateStateEventArgs(XpsViewerUpdateState.DownloadError, exception));
        }
    }
}
