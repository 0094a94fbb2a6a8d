/*
 * Builds the suggestion list for a search box and applies an accepted suggestion. Both entry
 * points first locate the token under the caret with FindTokenAtCaret. GetAutocompleteItems then
 * asks the preceding token what may follow, lets the host's context filter that, and turns the
 * result into preset items. OnAutoCompleteItemAccepted replaces the typed prefix in the host text.
 * Hosts that are not ISearchStrategyHost get no suggestions and no edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.Theme.Controls.SearchBox.SearchEditStrategy
{
    /// <summary>
    /// Suggestions for a search box: what may stand at the caret after the token before it
    /// (keywords by alias, the preset values of arguments, commands), matched against the part
    /// of the token typed before the caret. Accepting one replaces that part.
    /// </summary>
    public class SearchEditStrategy : IAutocompleteStrategy
    {
        public AutocompleteItems GetAutocompleteItems(IAutocompleteStrategyHost host)
        {
            var searchHost = host as ISearchStrategyHost;
            var expression = searchHost?.SearchExpression;
            if (expression == null || expression.Tokens.Count == 0)
                return new AutocompleteItems(new IPresetItem[0], string.Empty, 0);

            var (index, typed) = FindTokenAtCaret(expression, searchHost.CaretIndex);
            // Index is always at least 1, because FindTokenAtCaret starts at token 1 and returns
            // Tokens.Count only when there are tokens, so the previous token always exists.
            var previous = expression.Tokens[index - 1];
            var context = searchHost.SearchExpressionContext;
            var tokensBefore = expression.Tokens.Take(index).ToList();
            var nextTokens = previous.GetNextTokens(tokensBefore);
            if (context != null)
                nextTokens = context.ValidateNextTokens(expression, previous, nextTokens) ?? new List<IToken>();

            var items = new List<IPresetItem>();
            foreach (var token in nextTokens)
            {
                if (token is IKeywordToken keyword)
                {
                    if (keyword.IsSuggestible && !string.IsNullOrWhiteSpace(keyword.Alias) && Matches(keyword.Alias, typed))
                        items.Add(new KeywordPresetItem(keyword.Alias, keyword.Hint));
                }
                else if (token is IArgumentToken argument && context != null)
                {
                    var presets = context.GetPresetItems(argument) ?? Enumerable.Empty<IPresetItem>();
                    // Preset values of arguments are prefix-filtered unless the argument asks to
                    // show them all; command presets below are never filtered by the typed text.
                    items.AddRange(argument.SuggestIgnoringText ? presets : presets.Where(x => Matches(x.DisplayValue, typed)));
                }
                else if (token is ICommandToken command && context != null)
                {
                    items.AddRange(command.GetPresetItems(context) ?? Enumerable.Empty<IPresetItem>());
                }
            }

            // Duplicates are dropped by display value and Id together. Keyword items (null Id)
            // with the same alias collapse into one, while presets that share a label but not an
            // Id all stay.
            return new AutocompleteItems(items.Distinct(new DisplayValueComparer()), typed, index);
        }

        public void OnAutoCompleteItemAccepted(IPresetItem selectedItem, IAutocompleteStrategyHost host)
        {
            var searchHost = host as ISearchStrategyHost;
            var expression = searchHost?.SearchExpression;
            if (selectedItem == null || expression == null)
                return;

            var (_, typed) = FindTokenAtCaret(expression, searchHost.CaretIndex);
            var text = host.Text ?? string.Empty;
            var caret = Math.Min(searchHost.CaretIndex, text.Length);
            // The typed prefix ends at the caret. For example, caret 9 with typed "ab" gives start
            // 7, so text from 7 to 9 is replaced and the caret lands after the inserted value.
            var start = caret - typed.Length;
            host.Text = text.Substring(0, start) + selectedItem.DisplayValue + text.Substring(caret);
            searchHost.CaretIndex = start + (selectedItem.DisplayValue ?? string.Empty).Length;
        }

        /// <summary>
        /// The index of the token the caret stands in (or of the one that would come next when
        /// the caret is right after a keyword) and its text before the caret.
        /// </summary>
        private static (int Index, string Typed) FindTokenAtCaret(ISearchExpression expression, int caretIndex)
        {
            var position = 0;
            // Token 0 is skipped and its text is not counted, so positions are measured from the
            // start of token 1. For example, with tokens 1 and 2 being "name" (a keyword) and
            // "abc", caret 2 gives (1, "na"), caret 4 gives (2, "") and caret 6 gives (2, "ab").
            for (var i = 1; i < expression.Tokens.Count; i++)
            {
                var tokenText = expression.Tokens[i].ToString() ?? string.Empty;
                var end = position + tokenText.Length;
                if (caretIndex <= end)
                {
                    // A whole keyword before the caret is done: the suggestions are for what
                    // follows it.
                    if (caretIndex == end && expression.Tokens[i] is IKeywordToken)
                        return (i + 1, string.Empty);
                    return (i, tokenText.Substring(0, caretIndex - position));
                }

                position = end;
            }

            // With the caret after all tokens, the suggestions are for a new token at the end.
            return (expression.Tokens.Count, string.Empty);
        }

        private static bool Matches(string value, string typed)
        {
            // An empty typed text matches everything; otherwise the match is a case-insensitive,
            // culture-aware prefix match.
            return string.IsNullOrEmpty(typed) ||
                   (value != null && value.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase));
        }

        private class KeywordPresetItem : PresetItem
        {
            public KeywordPresetItem(string alias, string hint) : base(null, alias, null, hint)
            {
            }
        }

        private class DisplayValueComparer : IEqualityComparer<IPresetItem>
        {
            public bool Equals(IPresetItem x, IPresetItem y)
            {
                return x?.DisplayValue == y?.DisplayValue && x?.Id == y?.Id;
            }

            public int GetHashCode(IPresetItem obj)
            {
                // Hashes only the display value, which agrees with Equals since equal items share
                // it.
                return (obj.DisplayValue ?? string.Empty).GetHashCode();
            }
        }
    }
}
