/*
 * Turns update-server callbacks into a single event. Each callback wraps a PilotUpdateState value
 * in PilotUpdaterStateEventArgs, adding a message, exception or progress number for some states.
 * It then raises PilotUpdaterStateChanged with this listener as the sender. When no handler is
 * attached, every callback does nothing. Nothing is queued, so handlers must subscribe before the
 * update server starts calling in, or they miss the earlier states.
 */
using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    internal class UpdateServerListerner : IUpdateServerListener
    {
        /// <summary>
        /// This is the only outlet for every callback, so subscribers tell states apart by the
        /// PilotUpdateState in the arguments.
        /// </summary>
        public event EventHandler<PilotUpdaterStateEventArgs> PilotUpdaterStateChanged;

        public void UpdateNotFound()
        {
            // The null check makes the callback a no-op when nobody has subscribed; every method
            // below follows the same pattern.
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UpdateNotFound));
        }

        public void NewActualReleaseAvailable()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewActualReleaseAvailable));
        }

        public void NewReleaseAvailable()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewReleaseAvailable));
        }

        public void ReleaseUpdateNotAvailable()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.ReleaseNotAvailable));
        }

        public void NewActualBetaAvailable()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewActualBetaAvailable));
        }

        public void NewBetaAvaible()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewBetaAvailable));
        }

        public void BetaUpdateNotAvailable()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.BetaNotAvailable));
        }

        /// <summary>
        /// Errors are split by HResult. An exception whose HResult equals that of a new
        /// NullReferenceException or ArgumentException is reported as VersionFileReadError; any
        /// other is reported as UpdateServerError. Because the match is on the code and not the
        /// type, any exception carrying the same code is classed the same way. Only the message is
        /// passed on.
        /// </summary>
        public void UpdateServerError(Exception e)
        {
            // With no subscribers, e is never read.
            if (PilotUpdaterStateChanged != null)
                if (e.HResult.Equals(new NullReferenceException().HResult) ||
                    e.HResult.Equals(new ArgumentException().HResult))
                    PilotUpdaterStateChanged(this,
                        new PilotUpdaterStateEventArgs(PilotUpdateState.VersionFileReadError, e.Message));
                else
                    PilotUpdaterStateChanged(this,
                        new PilotUpdaterStateEventArgs(PilotUpdateState.UpdateServerError, e.Message));
        }

        public void DownloadStarted()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadStarted));
        }

        public void DownloadFinished()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadFinished));
        }

        public void DownloadError(Exception e)
        {
            // Unlike the other error callbacks, this one passes the whole exception rather than
            // its message, so handlers can inspect its type.
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadError, e));
        }

        public void DownloadInProgress(int progress)
        {
            // The progress value is forwarded unchanged; the code sets no range on it.
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this,
                    new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadInProgress, progress));
        }

        /// <summary>
        /// This state is reported separately from DownloadFinished.
        /// </summary>
        public void DownloadedButNotSent()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this,
                    new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadedButNotSent));
        }

        public void UploadStarted()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadStarted));
        }

        public void UploadFinished()
        {
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadFinished));
        }

        public void UploadError(Exception e)
        {
            // Only e.Message is forwarded, so handlers cannot see the exception's type.
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadError, e.Message));
        }

        public void UploadInProgress(int progress)
        {
            // Upload progress is forwarded unchanged, just as download progress is.
            if (PilotUpdaterStateChanged != null)
                PilotUpdaterStateChanged(this,
                    new PilotUpdaterStateEventArgs(PilotUpdateState.UploadInProgress, progress));
        }
    }
}
