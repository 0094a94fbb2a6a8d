using System.Collections.Generic;

namespace Welletec.Pilot.Common.Annotations.Filters
{
    /// <summary>
    /// Receives the annotation filters once a loader has read them, and applies the one chosen.
    /// </summary>
    public interface IAnnotationFilters
    {
        IAnnotationFilterItem SelectedFilter { get; set; }
        void FilterLoaded(IEnumerable<IAnnotationFilterItem> filterItems);
        void Search(string searchString);
        void SetFilter(IAnnotationFilterItem filter);
        void StartFilterListening();
    }
}
