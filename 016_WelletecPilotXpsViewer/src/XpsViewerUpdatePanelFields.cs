/*
 * Holds a snapshot of the update panel's state: visibility, progress, info and error messages,
 * text colour and which kinds of update are available. Equality and hashing compare nine of these
 * values, so two snapshots can be checked for a real change. IsForcedCheckUpdateActual and the
 * derived IsAnyUpdateAvailable take no part in either.
 */
using System.Windows.Media;

namespace Welletec.Pilot.XpsViewer
{
    public sealed class XpsViewerUpdatePanelFields
    {
        /// <summary>
        /// The defaults give a hidden panel with no update offered and progress 0. The messages
        /// start empty and the colour non-null because Equals calls Equals on these members of this
        /// instance.
        /// </summary>
        public XpsViewerUpdatePanelFields()
        {
            // Default values for fields
            IsForcedCheckUpdateActual = false;
            IsPanelVisible = false;
            IsBetaAvailable = false;
            IsReleaseAvailable = false;
            IsUpdateInProgress = false;
            IsRestartButtonVisible = false;
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;
            Progress = 0;
            InfoColor = Brushes.Black; 
        }

        public bool IsPanelVisible { get; set; }
        public bool IsUpdateInProgress { get; set; }
        public bool IsRestartButtonVisible { get; set; }
        public int Progress { get; set; }
        public string ErrorMessage { get; set; }
        public string InfoMessage { get; set; }
        public bool IsReleaseAvailable { get; set; }
        public bool IsBetaAvailable { get; set; }
        public Brush InfoColor { get; set; }
        public bool IsForcedCheckUpdateActual { get; set; }
        /// <summary>
        /// Computed on each read rather than stored; for example, beta true and release false gives
        /// true.
        /// </summary>
        public bool IsAnyUpdateAvailable => IsBetaAvailable || IsReleaseAvailable;

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type fails the cast and yields false.
            var that = obj as XpsViewerUpdatePanelFields;
            if (that == null)
                return false;
            return this.IsPanelVisible == that.IsPanelVisible &&
                   this.IsUpdateInProgress == that.IsUpdateInProgress &&
                   this.IsRestartButtonVisible == that.IsRestartButtonVisible &&
                   this.Progress == that.Progress &&
                   this.ErrorMessage.Equals(that.ErrorMessage) &&
                   this.InfoMessage.Equals(that.InfoMessage) &&
                   this.InfoColor.Equals(that.InfoColor) &&
                   this.IsBetaAvailable.Equals(that.IsBetaAvailable) &&
                   this.IsReleaseAvailable.Equals(that.IsReleaseAvailable);
                
        }

        /// <summary>
        /// Hashes the same nine values that Equals compares, so equal snapshots always produce
        /// equal hashes. Each step multiplies by 397 before XOR, and unchecked lets the arithmetic
        /// wrap instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = IsPanelVisible.GetHashCode();
                hashCode = (hashCode * 397) ^ IsUpdateInProgress.GetHashCode();
                hashCode = (hashCode * 397) ^ IsRestartButtonVisible.GetHashCode();
                // Progress is already an int, so it is mixed in as is without calling GetHashCode.
                hashCode = (hashCode * 397) ^ Progress;
                hashCode = (hashCode * 397) ^ IsReleaseAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ IsBetaAvailable.GetHashCode();
                hashCode = (hashCode * 397) ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InfoMessage != null ? InfoMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InfoColor != null ? InfoColor.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Lists the same nine values that Equals compares; IsForcedCheckUpdateActual is not shown.
        /// </summary>
        public override string ToString()
        {
            return string.Format("IsPanelVisible:{0}, IsUpdateInProgress:{1}, IsRestartButtonVisible:{2}, ErrorMessage:{3}, InfoMessage:{4}, Progress:{5}, Color:{6},IsReleaseAvailable:{7} ,IsBetaAvailable:{8}", IsPanelVisible, IsUpdateInProgress, IsRestartButtonVisible, ErrorMessage, InfoMessage, Progress, InfoColor, IsReleaseAvailable, IsBetaAvailable);
        }
    }
}
