namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    /// <summary>
    /// What the update server reported last: whether a release or beta is available, and how the
    /// download of an update and its upload to the Pilot server go.
    /// </summary>
    public enum PilotUpdateState
    {
        UpdateNotFound,
        NewActualReleaseAvailable,
        NewReleaseAvailable,
        ReleaseNotAvailable,
        NewActualBetaAvailable,
        NewBetaAvailable,
        BetaNotAvailable,
        UpdateServerError,
        VersionFileReadError,
        DownloadStarted,
        DownloadInProgress,
        DownloadFinished,
        DownloadError,
        DownloadedButNotSent,
        UploadStarted,
        UploadInProgress,
        UploadFinished,
        UploadError
    }
}
