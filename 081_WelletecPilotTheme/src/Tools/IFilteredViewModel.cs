using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// A view model whose list a filter edit filters: the filter text, the rule that matches items
    /// against it, and what the filtering found (empty result, words to highlight).
    /// </summary>
    public interface IFilteredViewModel
    {
        string Filter { get; }

        IFilterRule FilterRule { get; }

        bool IsFiltrationResultEmpty { get; set; }

        IEnumerable<string> SearchWords { get; set; }
    }
}
