/*
 * Base for each node in the search panel tree. Type, parent group, a random Id and depth are fixed
 * at construction, and position values come from the parent's Items. Validity reaches WPF binding
 * through INotifyDataErrorInfo, where HasErrors mirrors IsValid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public abstract class SearchPanelItemBase : PropertyChangedBase, INotifyDataErrorInfo
    {
        protected SearchPanelItemBase(GroupViewModel parent, SearchSetItemType type)
        {
            ItemType = type;
            ParentGroup = parent;
            Id = Guid.NewGuid().ToString();
            // A null parent makes parent?.NestingLevel + 1 null, so ?? gives 0 for root items; a
            // child of a depth-1 group gets 2.
            NestingLevel = parent?.NestingLevel + 1 ?? 0;
        }

        public GroupViewModel ParentGroup { get; }

        public SearchSetItemType ItemType { get; }

        public string Id { get; set; }

        public int NestingLevel { get; }

        public bool IsValid { get; set; }

        public bool IsAttached { get; set; }

        public bool IsLast
        {
            get
            {
                // An item not in the collection gets index -1 and so is never last.
                var i = ParentGroup.Items.IndexOf(this);
                return ParentGroup.Items.Count > 0 && ParentGroup.Items.Count - 1 == i;
            }
        }

        /// <summary>
        /// Items with no parent read 0; an item missing from its parent's Items reads -1.
        /// </summary>
        private int SequenceNumber => ParentGroup?.Items?.IndexOf(this) ?? 0;

        /// <summary>
        /// Example: the third child of a depth-1 group gives "1-2".
        /// </summary>
        public string NestingLevelAndSequenceNumber => $"{NestingLevel}-{SequenceNumber}";


        /// <summary>
        /// Only IsLast is raised again; GroupViewModel calls this on all children after each add or
        /// remove.
        /// </summary>
        public void Invalidate()
        {
            NotifyOfPropertyChange(nameof(IsLast));
        }

        /// <summary>
        /// No per-property errors by default; derived types may override.
        /// </summary>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            yield break;
        }

        public bool HasErrors => !IsValid;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        protected void InvokeErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
