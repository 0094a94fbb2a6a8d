/*
 * Do-nothing implementation of the annotation filter interface: it is never visible, offers no
 * filters and ignores every call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Common.Annotations.Filters
{
    internal class EmptyAnnotationFilters : IAnnotationFilters
    {
        public IAnnotationFilterItem SelectedFilter { get; set; }
        /// <summary>
        /// Each read returns a fresh empty collection, so items added to it are lost.
        /// </summary>
        public ObservableCollection<IAnnotationFilterItem> Filters { get { return new ObservableCollection<IAnnotationFilterItem>(); } }
        public bool IsVisible { get { return false; } }

        public void FilterLoaded(IEnumerable<IAnnotationFilterItem> filterItems)
        {
        }

        public void Search(string searchString)
        {
        }

        public void SetFilter(IAnnotationFilterItem filter)
        {
        }

        public void StartFilterListening()
        {
        }
    }
}
