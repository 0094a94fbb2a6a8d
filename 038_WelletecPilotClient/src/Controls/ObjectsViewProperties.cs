using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// What one objects view shows, handed from the view to every node it creates: the types
    /// listed, whether the list has column headers, and the filter applied to its objects.
    /// A list with column headers (the explorer's and the managers' lists) shows the results of a
    /// saved search as the search's children; trees and previews do not.
    /// </summary>
    public class ObjectsViewProperties
    {
        public ObjectsViewProperties(ITypeFilter typeFilter, bool showColumnHeader = false, IObjectFilter objectFilter = null)
        {
            TypeFilter = typeFilter;
            ShowColumnHeader = showColumnHeader;
            ObjectFilter = objectFilter;
        }

        public ITypeFilter TypeFilter { get; }
        public bool ShowColumnHeader { get; }
        public IObjectFilter ObjectFilter { get; }
        public bool ShowSearchResult => ShowColumnHeader;
    }
}
