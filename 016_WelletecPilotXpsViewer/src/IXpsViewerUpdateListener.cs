/*
 * Declares the listener side of updating: one void method per update outcome, an event carrying
 * XpsViewerUpdateStateEventArgs, and an enum naming seven of those outcomes.
 */
using System;

namespace Welletec.Pilot.XpsViewer
{
    public interface IXpsViewerUpdateListener
    {
        event EventHandler<XpsViewerUpdateStateEventArgs> XpsViewerUpdaterStateChanged;

        void XpsViewerIsUpToDate();

        void NewReleaseAvailable();

        void NewBetaAvailable();

        void DownloadStarted();

        void DownloadFinished();
        void DownloadError(Exception e);

        void DownloadInProgress(int percentage);

        void DownloadUpdateError(string s);

        void XpsViewerUpdateError(Exception exception);
    }

    /// <summary>
    /// Has no members matching the DownloadUpdateError or XpsViewerUpdateError callbacks.
    /// </summary>
    public enum XpsViewerUpdateState
    {
        UpToDate,
        DownloadStarted,
        DownloadFinished,
        DownloadError,
        DownloadInProgress,
        NewReleaseAvailable,
        NewBetaAvailable,
    }
}
