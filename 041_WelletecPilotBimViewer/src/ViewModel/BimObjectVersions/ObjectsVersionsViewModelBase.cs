/*
 * Holds a list of object versions and exposes it as a view sorted newest first by UTC date, with
 * an optional text filter. Setting FilterText splits it into words, notifies listeners and
 * refreshes the view. The filter handler takes part only between EnableFilter and DisableFilter,
 * and Dispose detaches it. The handler matches the whole filter text, not the split words,
 * case-insensitively against a version's index text, date text, model part name or creator.
 * Helpers select a version and produce copies of every version tagged with a given group id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;

namespace Welletec.Pilot.BimViewer.ViewModel.BimObjectVersions
{
    public class ObjectsVersionsViewModelBase : PropertyChangedBase, IDisposable
    {
        /// <summary>
        /// Defaults to a new id for each instance and is settable, so callers can assign their own
        /// group.
        /// </summary>
        public Guid GroupId { get; set; } = Guid.NewGuid();

        private readonly ObservableCollection<ObjectVersionModel> _versionsCollection;
        private readonly CollectionViewSource _versions;

        private string[] _filterWords;
        private string _filterText = string.Empty;

        public ObjectsVersionsViewModelBase()
        {
            _versions = new CollectionViewSource();
            _versionsCollection = new ObservableCollection<ObjectVersionModel>();
            _versions.Source = _versionsCollection;
            // Sorting applies only to the view. VersionsCollection keeps insertion order, and
            // SelectActualVersion reads that collection, so it takes the first item inserted.
            _versions.SortDescriptions.Add(new SortDescription(nameof(ObjectVersionModel.DateUtc), ListSortDirection.Descending));
        }

        public ICollectionView Versions => _versions.View;
        public ObservableCollection<ObjectVersionModel> VersionsCollection => _versionsCollection;

        public virtual ObjectVersionModel SelectedVersion { get; set; }

        public string FilterText
        {
            get => _filterText;
            set
            {
                _filterText = value;
                // A null value gives an empty word array, and repeated spaces produce no empty
                // words, so "a  b" gives ["a", "b"].
                _filterWords = value?.Split(' ').Where(x => !string.IsNullOrEmpty(x)).ToArray() ?? new string[0];

                NotifyOfPropertyChange(nameof(FilterWords));

                Versions.Refresh();
                NotifyOfPropertyChange(nameof(FilterText));
            }
        }

        public string[] FilterWords => _filterWords;

        private void usersCollection_Filter(object sender, FilterEventArgs e)
        {
            // Null or empty filter text accepts every item without inspecting it.
            if (string.IsNullOrEmpty(FilterText))
            {
                e.Accepted = true;
                return;
            }
            var objectNode = e.Item as ObjectVersionModel;

            e.Accepted = ContainsText(objectNode, FilterText);
        }

        protected bool ContainsText(ObjectVersionModel objectNode, string text)
        {
            return     (objectNode.VersionIndexText != null && objectNode.VersionIndexText.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
                   || (objectNode.DateText != null && objectNode.DateText.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
                   || (objectNode.ModelPartName != null && objectNode.ModelPartName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1)
                   || (objectNode.Creator != null && objectNode.Creator.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1);
        }

        public IReadOnlyList<ObjectVersionModel> GetVersionsToCompare(Guid groupId)
        {
            // The result is a new list of Clone results; this collection itself is not changed.
            return _versionsCollection.Select(x => x.Clone(groupId)).ToList();
        }

        public void SelectActualVersion()
        {
            // Throws if the collection is empty.
            SelectedVersion = VersionsCollection.First();
        }

        public void SelectVersionByRevision(DateTime revision)
        {
            // Needs an exact DateUtc match and throws when none is found.
            SelectedVersion = VersionsCollection.First(x => x.DateUtc == revision);
        }

        public virtual void EnableFilter()
        {
            _versions.Filter += usersCollection_Filter;
        }

        public virtual void DisableFilter()
        {
            _versions.Filter -= usersCollection_Filter;
        }

        public virtual void Dispose()
        {
            DisableFilter();
        }
    }
}
