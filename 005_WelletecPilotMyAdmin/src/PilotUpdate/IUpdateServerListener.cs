using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    /// <summary>
    /// Receives the update server's answers: which versions are available, server errors, and the
    /// progress of downloading an update and uploading it to the Pilot server.
    /// </summary>
    public interface IUpdateServerListener
    {
        void UpdateNotFound();
        void NewActualReleaseAvailable();
        void NewReleaseAvailable();
        void ReleaseUpdateNotAvailable();
        void NewActualBetaAvailable();
        void NewBetaAvaible();
        void BetaUpdateNotAvailable();
        void UpdateServerError(Exception e);
        void DownloadStarted();
        void DownloadFinished();
        void DownloadError(Exception e);
        void DownloadInProgress(int progress);
        void DownloadedButNotSent();
        void UploadStarted();
        void UploadFinished();
        void UploadError(Exception e);
        void UploadInProgress(int progress);
    }
}
