/*
 * Turns the update server's callbacks into PilotUpdaterStateChanged events, one PilotUpdateState
 * per callback. Each method builds a PilotUpdaterStateEventArgs and raises the event on the
 * calling thread. With no subscribers nothing happens and nothing is kept for later. The failure
 * callbacks differ in how the exception reaches the event: DownloadError hands over the exception
 * itself, while UpdateServerError and UploadError pass only its message.
 */
using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    internal class UpdateServerListener : IUpdateServerListener
    {
        /// <summary>
        /// Handlers receive this listener as the sender.
        /// </summary>
        public event EventHandler<PilotUpdaterStateEventArgs> PilotUpdaterStateChanged;

        public void UpdateNotFound()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UpdateNotFound));
        }

        public void NewActualReleaseAvailable()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewActualReleaseAvailable));
        }

        public void NewReleaseAvailable()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewReleaseAvailable));
        }

        public void ReleaseUpdateNotAvailable()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.ReleaseNotAvailable));
        }

        public void NewActualBetaAvailable()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewActualBetaAvailable));
        }

        public void NewBetaAvaible()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.NewBetaAvailable));
        }

        public void BetaUpdateNotAvailable()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.BetaNotAvailable));
        }

        /// <summary>
        /// Unlike the other methods, it tests the event for null and then calls the delegate
        /// directly. When there are no subscribers the exception is dropped and no event is raised.
        /// </summary>
        public void UpdateServerError(Exception e)
        {
            if (PilotUpdaterStateChanged != null)
            {
                // Matching is by HResult value, compared with freshly created
                // NullReferenceException and ArgumentException instances, not by exception type. A
                // match reports VersionFileReadError; anything else reports UpdateServerError.
                // Both carry the raw message.
                if (e.HResult.Equals(new NullReferenceException().HResult) ||
                    e.HResult.Equals(new ArgumentException().HResult))
                {
                    PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.VersionFileReadError, e.Message));
                }
                else
                {
                    PilotUpdaterStateChanged(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UpdateServerError, e.Message));    
                }
            }
        }

        public void DownloadStarted()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadStarted));
        }

        public void DownloadFinished()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadFinished));
        }

        /// <summary>
        /// Passing the whole exception sends it through the event-args constructor that replaces a
        /// message of "1058" with the resource text.
        /// </summary>
        public void DownloadError(Exception e)
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadError, e));
        }

        /// <summary>
        /// Forwards the progress number as given, with no range check; the resolver copies it into
        /// UpdateProgress.
        /// </summary>
        public void DownloadInProgress(int progress)
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadInProgress, progress));
        }

        public void DownloadedButNotSent()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.DownloadedButNotSent));
        }

        public void UploadStarted()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadStarted));
        }

        public void UploadFinished()
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadFinished));
        }

        /// <summary>
        /// Only the message is passed on, so the "1058" replacement does not apply to upload
        /// failures.
        /// </summary>
        public void UploadError(Exception e)
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadError, e.Message));
        }

        public void UploadInProgress(int progress)
        {
            PilotUpdaterStateChanged?.Invoke(this, new PilotUpdaterStateEventArgs(PilotUpdateState.UploadInProgress, progress));
        }
    }
}
