/*
 * Manages task filters: the selected filter, an observable filter collection, invalidation, a
 * custom search item, list settings, and creating or updating personal filters.
 */
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Client.Controls;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface ITaskFilterController
    {
        INextTaskFilterItem SelectedFilter { get; }
        ObservableCollection<INextTaskFilterItem> Filters { get; }

        void InvalidateFilters();
        /// <summary>
        /// navigationType defaults to NavigateDirectly when omitted.
        /// </summary>
        void ShowCustomSearchFilterItem(Theme.Controls.SearchBox.Grammar.ISearchExpression searchExpression, NavigationType navigationType = NavigationType.NavigateDirectly);
        TaskFilters.CommonSettings.TaskFiltersListSettings TaskFiltersListSettings { get; }
        void CreatePersonalFilter(string name, string filter, bool select);
        /// <summary>
        /// Takes both oldName and newName together with the filter text in a single call.
        /// </summary>
        void UpdateFilter(string oldName, string newName, string filter);
    }
}
