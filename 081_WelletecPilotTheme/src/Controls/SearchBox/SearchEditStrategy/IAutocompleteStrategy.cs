using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy
{
    /// <summary>
    /// The text box an autocomplete strategy reads and edits.
    /// </summary>
    public interface IAutocompleteStrategyHost
    {
        string Text { get; set; }
    }

    /// <summary>
    /// A search box: its text with the caret, and the expression parsed from it.
    /// </summary>
    public interface ISearchStrategyHost : IAutocompleteStrategyHost
    {
        int CaretIndex { get; set; }

        int SelectionLength { get; }

        ISearchExpression SearchExpression { get; }

        ISearchExpressionContext SearchExpressionContext { get; }

        ISearchExpressionFactory ExpressionFactory { get; }
    }

    public interface IAutocompleteStrategy
    {
        AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host);

        void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host);
    }

    /// <summary>
    /// The suggestions, the text they are matched against and the index of the token they are
    /// for (the popup is placed under it).
    /// </summary>
    public class AutocompleteItems
    {
        public AutocompleteItems(IEnumerable<IPresetItem> items, string searchString, int selectedTokenIndex)
        {
            Items = items?.ToList() ?? new List<IPresetItem>();
            SearchString = searchString;
            SelectedTokenIndex = selectedTokenIndex;
        }

        public IList<IPresetItem> Items { get; }

        public string SearchString { get; }

        public int SelectedTokenIndex { get; }
    }

    /// <summary>
    /// Suggests nothing and accepts nothing.
    /// </summary>
    public class NullAutocompleteStrategy : IAutocompleteStrategy
    {
        public AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host)
        {
            return new AutocompleteItems(new IPresetItem[0], host?.Text, 0);
        }

        public void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host)
        {
        }
    }
}
