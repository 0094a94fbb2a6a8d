using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks
{
    /// <summary>
    /// The filter tabs of the older task list (incoming, in work, in control, completed, revoked):
    /// choosing another one tells the list, which searches again. A typed query selects none
    /// (Custom).
    /// </summary>
    [Obsolete]
    internal class TaskFiltersViewModel : PropertyChangedBase
    {
        private readonly Action<SearchKind> _filterSelected;
        private SearchKind _selectedFilter = SearchKind.Incoming;

        public TaskFiltersViewModel(Action<SearchKind> filterSelected)
        {
            _filterSelected = filterSelected;
        }

        public IReadOnlyList<SearchKind> Filters { get; } = new[]
        {
            SearchKind.Incoming, SearchKind.Work, SearchKind.InControl, SearchKind.Completed, SearchKind.Canceled
        };

        public SearchKind SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                if (_selectedFilter == value)
                    return;
                _selectedFilter = value;
                NotifyOfPropertyChange(() => SelectedFilter);
                _filterSelected?.Invoke(value);
            }
        }
    }
}
