/*
 * Holds the update info panel's display flags, progress and error text as one mutable value.
 * Equality is by value: Equals compares every property. GetHashCode mixes only fields that Equals
 * also compares, so equal instances hash alike. The constructor starts every flag false, progress
 * at 0 and the error text empty, so two default instances compare equal.
 */
namespace Welletec.Pilot.MyAdmin.PilotUpdate
{
    public sealed class UpdateInfoPanelFields
    {
        /// <summary>
        /// Compares the properties one by one. The message uses string.Equals, which is ordinal and
        /// treats two nulls as equal. The method is private, so callers reach it through the object
        /// overload.
        /// </summary>
        private bool Equals(UpdateInfoPanelFields other)
        {
            return IsInfoPanelVisible.Equals(other.IsInfoPanelVisible) 
                && UpdateProgress == other.UpdateProgress 
                && IsUpdateServerErrorOccurred.Equals(other.IsUpdateServerErrorOccurred) 
                && IsVersionFileReadError.Equals(other.IsVersionFileReadError) 
                && string.Equals(PilotUpdateErrorMessage, other.PilotUpdateErrorMessage) 
                && IsUpdateInProgress.Equals(other.IsUpdateInProgress) 
                && IsReleaseAvailable.Equals(other.IsReleaseAvailable) 
                && IsBetaAvailable.Equals(other.IsBetaAvailable) 
                && IsDownloadedButNotSent.Equals(other.IsDownloadedButNotSent) 
                && IsUploadFinished == other.IsUploadFinished
                && IsActualBetaAvailable.Equals(other.IsActualBetaAvailable)
                && IsActualReleaseAvailable.Equals(other.IsActualReleaseAvailable)
                && IsBetaNotAvailable.Equals(other.IsBetaNotAvailable)
                && IsReleaseNotAvailable.Equals(other.IsReleaseNotAvailable);
        }

        /// <summary>
        /// Folds each field in by multiplying the running value by 397 and XOR-ing in the next
        /// field's hash; unchecked makes overflow wrap instead of throw. The properties are
        /// settable, so the hash changes whenever one of them does, and an instance must not be
        /// changed while it sits in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = IsInfoPanelVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ UpdateProgress;
                hashCode = (hashCode * 397) ^ IsUpdateServerErrorOccurred.GetHashCode();
                hashCode = (hashCode * 397) ^ (PilotUpdateErrorMessage != null ? PilotUpdateErrorMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PilotUpdateErrorMessage != null ? PilotUpdateErrorMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsUpdateInProgress.GetHashCode();
                hashCode = (hashCode * 397) ^ IsReleaseAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsReleaseNotAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsActualReleaseAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsBetaAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsActualBetaAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsBetaNotAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsDownloadedButNotSent.GetHashCode();
                hashCode = (hashCode * 397) ^ IsUploadFinished.GetHashCode();
                return hashCode;
            }
        }

        public bool IsInfoPanelVisible { get; set; }
        public int UpdateProgress { get; set; }
        public bool IsUpdateServerErrorOccurred { get; set; }
        public bool IsVersionFileReadError { get; set; }
        public string PilotUpdateErrorMessage { get; set; }
        public bool IsUpdateInProgress { get; set; }
        public bool IsReleaseAvailable { get; set; }
        public bool IsActualReleaseAvailable { get; set; }
        public bool IsReleaseNotAvailable { get; set; }
        public bool IsBetaAvailable { get; set; }
        public bool IsActualBetaAvailable { get; set; }
        public bool IsBetaNotAvailable { get; set; }
        public bool IsDownloadedButNotSent { get; set; }
        public bool IsUploadFinished { get; set; }

        /// <summary>
        /// True when any of the six release or beta flags is set, including the two "not available"
        /// ones. Example: with only IsReleaseNotAvailable true it still returns true. Error,
        /// progress and upload flags are not considered.
        /// </summary>
        public bool IsAnyUpdateAvailable => IsBetaAvailable || IsReleaseAvailable || IsActualBetaAvailable || IsActualReleaseAvailable || IsReleaseNotAvailable || IsBetaNotAvailable;
        /// <summary>
        /// Sets the error text to empty rather than null, so string comparison and hashing see a
        /// real value on a fresh instance.
        /// </summary>
        public UpdateInfoPanelFields()
        {
            IsInfoPanelVisible = false;
            UpdateProgress = 0;
            IsUpdateServerErrorOccurred = false;
            IsVersionFileReadError = false;
            PilotUpdateErrorMessage = string.Empty;
            IsUpdateInProgress = false;
            IsReleaseAvailable = false;
            IsActualReleaseAvailable = false;
            IsReleaseAvailable = false;
            IsReleaseNotAvailable = false;
            IsActualBetaAvailable = false;
            IsBetaAvailable = false;
            IsBetaNotAvailable = false;
            IsDownloadedButNotSent = false;
            IsUploadFinished = false;
        }

        /// <summary>
        /// Null gives false and the same reference gives true before any field is read. The type
        /// test then rejects every other type before the field-by-field overload runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is UpdateInfoPanelFields && Equals((UpdateInfoPanelFields) obj);
        }

        /// <summary>
        /// Writes each field as a name and value on one line. Some labels differ from the property
        /// names; for example, IsDownloadedButNotSent prints as wasUpdateDownloadedButNotSent.
        /// </summary>
        public override string ToString()
        {
            return $"IsInfoPanelVisible:{IsInfoPanelVisible}, UpdateProgress:{UpdateProgress}, " +
                   $"IsUpdateServerErrorOccurred:{IsUpdateServerErrorOccurred}, " +
                   $"IsVersionFileReadError:{IsVersionFileReadError}, " +
                   $"pilotUpdateErrorMessage:{PilotUpdateErrorMessage}, isUpdateInProgress:{IsUpdateInProgress}, "+
                   $"IsReleaseAvailable:{IsReleaseAvailable}, IsActualReleaseAvailable:{IsActualReleaseAvailable}, " +
                   $"IsReleaseNotAvailable:{IsReleaseNotAvailable} "+
                   $"wasUpdateDownloadedButNotSent:{IsDownloadedButNotSent}, "+
                   $"IsBetaAvailable: {IsBetaAvailable}, IsActualBetaAvailable: {IsActualBetaAvailable},"+
                   $"IsBetaNotAvailable: {IsBetaNotAvailable}, IsUploadFinished: {IsUploadFinished}";
        }
    }
}
