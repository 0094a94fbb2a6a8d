/*
 * Holds the values a comparison popup binds to: the two version labels and five node counts read
 * from a VersionsComparisonInfo. Every property raises a change notification when it is set, and
 * InvalidateAppearance raises one notification covering all of them.
 */
using Welletec.Pilot.BimViewer.Data.BimModelSource;
using Welletec.Pilot.BimViewer.Viewer.MainView;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    /// <summary>
    /// The two versions being compared and how many nodes each kind of change holds.
    /// </summary>
    public class ComparePopup : AirspaceOverlayPopupBase
    {
        private readonly IMainViewModel _mainViewModel;
        private string _versionFrom;
        private string _versionTo;
        private int _addedCount;
        private int _removedCount;
        private int _modifiedCount;
        private int _attributesModifiedCount;
        private int _unchangedCount;

        /// <summary>
        /// The counts are read once here, so later changes to versionsComparisonInfo do not reach
        /// the popup. A null versionsComparisonInfo throws NullReferenceException on the first
        /// read.
        /// </summary>
        public ComparePopup(string versionFrom, string versionTo, VersionsComparisonInfo versionsComparisonInfo, IMainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _versionFrom = versionFrom;
            _versionTo = versionTo;
            // These assignments go straight to the fields and raise no notifications. That is
            // enough here because nothing can be bound to the popup before construction finishes.
            _addedCount = versionsComparisonInfo.AddedNodes;
            _modifiedCount = versionsComparisonInfo.ModifiedNodes;
            _attributesModifiedCount = versionsComparisonInfo.AttributesModifiedNodes;
            // The comparison's DeletedNodes becomes the popup's RemovedCount, so the two names
            // refer to the same number.
            _removedCount = versionsComparisonInfo.DeletedNodes;
            _unchangedCount = versionsComparisonInfo.UnchangedNodes;
        }

        public string VersionFrom
        {
            get => _versionFrom;
            set
            {
                _versionFrom = value;
                // The notification is raised after the field is written, so bindings always read
                // the new value. It is raised even when the value has not changed.
                NotifyOfPropertyChange();
            }
        }

        public string VersionTo
        {
            get => _versionTo;
            set
            {
                _versionTo = value;
                NotifyOfPropertyChange();
            }
        }

        public int AddedCount
        {
            get => _addedCount;
            set
            {
                _addedCount = value;
                NotifyOfPropertyChange();
            }
        }

        public int RemovedCount
        {
            get => _removedCount;
            set
            {
                _removedCount = value;
                NotifyOfPropertyChange();
            }
        }

        public int ModifiedCount
        {
            get => _modifiedCount;
            set
            {
                _modifiedCount = value;
                NotifyOfPropertyChange();
            }
        }

        public int AttributesModifiedCount
        {
            get => _attributesModifiedCount;
            set
            {
                _attributesModifiedCount = value;
                NotifyOfPropertyChange();
            }
        }

        public int UnchangedCount
        {
            get => _unchangedCount;
            set
            {
                _unchangedCount = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Redraws the popup after its values were set one by one.
        /// </summary>
        public void InvalidateAppearance()
        {
            // A single notification for every property refreshes all bindings together, so the
            // view never sees only some of the counts updated.
            NotifyOfAllPropertiesChanged();
        }
    }
}
