using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions
{
    /// <summary>
    /// The versions compare dialog's lists: a model part's versions, the one selected in the
    /// versions panel (modified at the given time) as the base, and the version chosen to compare
    /// it with. The base version cannot be chosen again.
    /// </summary>
    public class ObjectsVersionsCompareViewModel : ObjectsVersionsViewModelBase
    {
        private ObjectVersionModel _selectedVersion;
        private ObjectVersionModel _selectedVersionToCompare;
        private bool _dimModelParts;

        public ObjectsVersionsCompareViewModel(Guid modelPartId, string modelPartName, DateTime modified, IReadOnlyList<ObjectVersionModel> versions)
        {
            ModelPartName = modelPartName;
            foreach (var version in versions)
            {
                VersionsCollection.Add(version.WithDisabled(version.DateUtc == modified));
            }

            SelectedVersion = VersionsCollection.FirstOrDefault(x => x.DateUtc == modified);
            EnableFilter();
        }

        public string ModelPartName { get; }

        public override ObjectVersionModel SelectedVersion
        {
            get => _selectedVersion;
            set
            {
                _selectedVersion = value;
                NotifyOfPropertyChange();
            }
        }

        public ObjectVersionModel SelectedVersionToCompare
        {
            get => _selectedVersionToCompare;
            set
            {
                _selectedVersionToCompare = value;
                NotifyOfPropertyChange();
                NotifyOfPropertyChange(nameof(RightModelPartsList));
            }
        }

        /// <summary>
        /// The model parts shown on the compared side: the part of the version chosen to compare.
        /// </summary>
        public IReadOnlyList<ObjectVersionModel> RightModelPartsList =>
            _selectedVersionToCompare == null ? new List<ObjectVersionModel>() : new List<ObjectVersionModel> { _selectedVersionToCompare };

        /// <summary>
        /// Whether the compare dims the nodes that did not change.
        /// </summary>
        public bool DimModelParts
        {
            get => _dimModelParts;
            set
            {
                _dimModelParts = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
