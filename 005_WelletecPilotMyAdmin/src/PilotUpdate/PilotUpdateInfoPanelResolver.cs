/*
 * Turns each updater state notification into a fresh set of flags for the update info panel.
 * GetFields switches on the state carried by the event arguments and builds a new
 * UpdateInfoPanelFields. IsInfoPanelVisible is set for every state except UpdateNotFound, which
 * yields the all-false default. Only DownloadStarted and DownloadInProgress read the previous
 * fields, to keep the release and beta flags while a download runs, so the caller has to keep the
 * last result and pass it back. The four error states copy the event's message into
 * PilotUpdateErrorMessage.
 */
using System;

namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    public static class PilotUpdateInfoPanelResolver
    {
        /// <summary>
        /// Returns a new object on every call and does not modify previousPanelFields.
        /// previousPanelFields may be null for every state except the two download states that copy
        /// from it.
        /// </summary>
        public static UpdateInfoPanelFields GetFields(PilotUpdaterStateEventArgs eventAruments,
                                                        UpdateInfoPanelFields previousPanelFields)
        {
            var state = eventAruments.State;
            switch (state)
            {
                // The default constructor leaves every flag false, progress at 0 and the message
                // empty, so the panel is hidden.
                case PilotUpdateState.UpdateNotFound:
                    return new UpdateInfoPanelFields();

                case PilotUpdateState.NewActualReleaseAvailable:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsActualReleaseAvailable = true
                    };

                case PilotUpdateState.NewReleaseAvailable:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsReleaseAvailable = true
                    };
                case PilotUpdateState.ReleaseNotAvailable:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsReleaseNotAvailable = true
                    };

                case PilotUpdateState.NewActualBetaAvailable:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsActualBetaAvailable = true
                    };

                case PilotUpdateState.NewBetaAvailable:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsBetaAvailable = true
                    };
                case PilotUpdateState.BetaNotAvailable:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsBetaNotAvailable = true
                    };

                case PilotUpdateState.UpdateServerError:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true, 
                        IsUpdateServerErrorOccurred = true, 
                        PilotUpdateErrorMessage = eventAruments.ErrorMessage
                    };

                case PilotUpdateState.VersionFileReadError:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsVersionFileReadError = true,
                        PilotUpdateErrorMessage = eventAruments.ErrorMessage
                    };

                // Carries the release and beta availability flags over from the previous fields so
                // the same availability text stays shown. It marks the update as in progress, puts
                // progress back to 0 and clears the downloaded-but-not-sent flag.
                case PilotUpdateState.DownloadStarted:
                    if (previousPanelFields == null)
                    {
                        // Throws before anything is built if the caller passes no previous fields.
                        throw new InvalidOperationException($"Previous state must be provided at {state} state");
                    }
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsReleaseAvailable = previousPanelFields.IsReleaseAvailable,
                        IsActualReleaseAvailable = previousPanelFields.IsActualReleaseAvailable,
                        IsReleaseNotAvailable = previousPanelFields.IsReleaseNotAvailable,
                        IsBetaAvailable = previousPanelFields.IsBetaAvailable,
                        IsActualBetaAvailable = previousPanelFields.IsActualBetaAvailable,
                        IsDownloadedButNotSent = false,
                        IsUpdateInProgress = true,
                        UpdateProgress = 0,
                    };

                // Does not look at the previous fields, so all availability flags drop to false.
                // Only the downloaded-but-not-sent and in-progress flags are set, and progress
                // stays at the default 0.
                case PilotUpdateState.UploadStarted:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsDownloadedButNotSent = true,
                        IsUpdateInProgress = true
                    };

                // Copies the availability flags from the previous fields, including
                // IsBetaNotAvailable, and takes progress from the event. Example: previous fields
                // with IsBetaAvailable true and an event progress of 40 give IsBetaAvailable true,
                // IsUpdateInProgress true and UpdateProgress 40.
                case PilotUpdateState.DownloadInProgress:
                    if (previousPanelFields == null)
                    {
                        throw new InvalidOperationException($"Previous state must be provided at {state} state");
                    }
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsReleaseAvailable = previousPanelFields.IsReleaseAvailable,
                        IsActualReleaseAvailable = previousPanelFields.IsActualReleaseAvailable,
                        IsReleaseNotAvailable = previousPanelFields.IsReleaseNotAvailable,
                        IsBetaAvailable = previousPanelFields.IsBetaAvailable,
                        IsActualBetaAvailable = previousPanelFields.IsActualBetaAvailable,
                        IsBetaNotAvailable = previousPanelFields.IsBetaNotAvailable,
                        IsDownloadedButNotSent = false,
                        IsUpdateInProgress = true,
                        UpdateProgress = eventAruments.Progress
                    };

                // Progress comes straight from the event. No availability flags are carried over,
                // so no previous fields are needed here.
                case PilotUpdateState.UploadInProgress:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsDownloadedButNotSent = true,
                        IsUpdateInProgress = true,
                        UpdateProgress = eventAruments.Progress
                    };

                // Sets IsReleaseAvailable to true without consulting the previous fields, keeps
                // IsUpdateInProgress true and puts progress back to 0.
                case PilotUpdateState.DownloadFinished:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsReleaseAvailable = true,
                        IsUpdateInProgress = true,
                        UpdateProgress = 0
                    };

                // Uses the same flag as UpdateServerError, so the two results differ only in their
                // message text.
                case PilotUpdateState.DownloadError:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true, 
                        IsUpdateServerErrorOccurred = true, 
                        PilotUpdateErrorMessage = eventAruments.ErrorMessage
                    };
                // Keeps IsDownloadedButNotSent true and leaves IsUpdateInProgress false. The error
                // text goes into PilotUpdateErrorMessage, but neither error flag is set.
                case PilotUpdateState.UploadError:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true,
                        IsDownloadedButNotSent = true,
                        PilotUpdateErrorMessage = eventAruments.ErrorMessage
                    };
                case PilotUpdateState.DownloadedButNotSent:
                    return new UpdateInfoPanelFields
                    {
                        IsInfoPanelVisible = true, 
                        IsDownloadedButNotSent = true
                    };
                // Only the visibility and upload-finished flags are set; every availability flag
                // is false.
                case PilotUpdateState.UploadFinished:
                    return new UpdateInfoPanelFields { IsInfoPanelVisible = true, IsUploadFinished = true };
            }
            // Reached for any PilotUpdateState value without a case above, including an integer
            // cast to the enum outside its named values.
            throw new NotSupportedException("State is not supported: " + state);
        }
    }
}
