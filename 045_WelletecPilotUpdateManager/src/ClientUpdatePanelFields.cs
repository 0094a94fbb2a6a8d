/*
 * Holds the values the update panel binds to: visibility, progress state, restart button, messages
 * and info colour. ClientUpdatePanelResolver creates a fresh instance for every update state, and
 * the view model replaces the whole object. For that reason the individual properties raise no
 * change notifications of their own. Value equality and the matching hash let two snapshots be
 * compared field by field.
 */
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.UpdateManager
{
    public sealed class ClientUpdatePanelFields : PropertyChangedBase
    {
        public bool IsPanelVisible { get; set; }
        public bool IsUpdateInProgress { get; set; }
        public bool IsRestartButtonVisible { get; set; }
        public int Progress { get; set; }
        public string ErrorMessage { get; set; }
        public string InfoMessage { get; set; }
        public Brush InfoColor { get; set; }

        /// <summary>
        /// These defaults describe a hidden, idle panel with empty texts. The resolver returns
        /// exactly this for the up-to-date and server-version-unavailable states.
        /// </summary>
        public ClientUpdatePanelFields()
        {
            IsPanelVisible = false;
            IsUpdateInProgress = false;
            IsRestartButtonVisible = false;
            ErrorMessage = string.Empty;
            InfoMessage = string.Empty;
            Progress = 0;
            InfoColor = Brushes.Black;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ClientUpdatePanelFields;
            if (other == null)
                return false;
            // ErrorMessage, InfoMessage and InfoColor are dereferenced on this instance, so they
            // must be non-null here. The other instance's values may be null.
            return IsPanelVisible == other.IsPanelVisible
                && IsUpdateInProgress == other.IsUpdateInProgress
                && IsRestartButtonVisible == other.IsRestartButtonVisible
                && Progress == other.Progress
                && ErrorMessage.Equals(other.ErrorMessage)
                && InfoMessage.Equals(other.InfoMessage)
                && InfoColor.Equals(other.InfoColor);
        }

        public override int GetHashCode()
        {
            // Each field is folded in by multiplying the running hash by 397 and xoring the next
            // value, so equal field values always give the same hash.
            return (((((IsPanelVisible.GetHashCode() * 397
                ^ IsUpdateInProgress.GetHashCode()) * 397
                ^ IsRestartButtonVisible.GetHashCode()) * 397 ^ Progress) * 397
                ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0)) * 397
                ^ (InfoMessage != null ? InfoMessage.GetHashCode() : 0)) * 397
                ^ (InfoColor != null ? InfoColor.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return string.Format("IsPanelVisible:{0}, IsUpdateInProgress:{1}, IsRestartButtonVisible:{2}, Message:{3}, InfoMessage:{4}, Progress:{5}, Color:{6}",
                IsPanelVisible, IsUpdateInProgress, IsRestartButtonVisible, ErrorMessage, InfoMessage, Progress, InfoColor);
        }
    }
}
