using System;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// A list's view model changed the search expression its viewer shows: the viewer puts it in
    /// its search box, or runs the search at once when ExecuteSearch is set.
    /// </summary>
    public class UiSearchStringChangedEventArgs : EventArgs
    {
        public UiSearchStringChangedEventArgs(ISearchExpression searchExpression, bool executeSearch)
        {
            SearchExpression = searchExpression;
            ExecuteSearch = executeSearch;
        }

        public ISearchExpression SearchExpression { get; }

        public bool ExecuteSearch { get; }
    }
}
