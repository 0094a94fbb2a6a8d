/*
 * Defines named object filters and a manager for them. Each filter pairs a caption with a settable
 * search expression and its criteria. The manager holds the available filters and the selected
 * one, and raises an event when the selection changes.
 */
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls.ListView.Filters
{
    public interface IObjectFilterItem
    {
        string Caption { get; }
        ISearchExpression SearchExpression { get; set; }
        IEnumerable<IObjectFilterCriterion> Criteria { get; }
    }

    public interface IObjectFiltersManager
    {
        IObjectFilterItem SelectedFilterItem { get; set; }
        IEnumerable<IObjectFilterItem> FilterItems { get; }

        event EventHandler SelectedFilterItemChanged;
    }
}
