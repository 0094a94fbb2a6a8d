/*
 * A filter rule that XAML can declare directly, since it returns itself as its markup value, and
 * that tests user view models against filter text. An empty filter matches everything; otherwise
 * word handling goes to FilterRuleHelper.MatchesByWords, with a case-insensitive substring search
 * over display name, name and org units as the per-text test.
 */
using System;
using System.Windows.Markup;
using Welletec.Pilot.VisualElements.Controls;
using IFilterRule = Welletec.Pilot.Theme.Controls.IFilterRule;

namespace Welletec.Pilot.MyAdmin
{
    public class AdUserViewModelFilterRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;

            // A null obj passes this cast and is rejected below, but any other type throws
            // InvalidCastException.
            var user = (AdUserViewModel)obj;
            if (user == null)
                return false;

            return FilterRuleHelper.MatchesByWords(user, filter, ContainsText);
        }

        private bool ContainsText(AdUserViewModel user, string text)
        {
            return ContainsText(text, user.DisplayName)
                   || ContainsText(text, user.Name)
                   || ContainsText(text, user.OrgUnits);
        }

        private bool ContainsText(string expected, string actual)
        {
            if (string.IsNullOrEmpty(expected))
                return true;

            if (string.IsNullOrEmpty(actual))
                return false;

            // Culture-invariant and case-insensitive, so "smi" matches a DisplayName of "John
            // SMITH".
            return actual.IndexOf(expected, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
