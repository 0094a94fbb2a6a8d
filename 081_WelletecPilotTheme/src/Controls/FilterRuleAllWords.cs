using System;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Represents a filtering rule to show objects which match all words contained within the filtering string.
    /// </summary>
    public class FilterRuleAllWords
    {
        private readonly string[] _words;

        public FilterRuleAllWords(string filterString)
        {
            // Splits on spaces and drops empty parts, so an empty or all-space string gives no
            // words.
            _words = filterString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool Matches(IFilterRule rule, object obj)
        {
            // Every word must match; with no words every object matches.
            for (int i = 0; i < _words.Length; i++)
            {
                if (!rule.Matches(obj, _words[i]))
                    return false;
            }

            return true;
        }
    }
}
