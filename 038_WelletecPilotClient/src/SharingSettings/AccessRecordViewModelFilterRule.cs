/*
 * Decides whether an access record matches a search text: an empty filter matches every record,
 * otherwise a case-insensitive substring test on PositionDisplayName decides. ProvideValue returns
 * the rule itself so it can be declared inline in XAML.
 */
using System;
using System.Windows.Markup;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.SharingSettings
{
    public class AccessRecordViewModelFilterRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;

            // A null object passes the cast and yields false; a non-null object of another type
            // throws InvalidCastException.
            var item = (AccessRecordViewModel)obj;
            if (item == null)
                return false;

            return ContainsText(item, filter);
        }

        private bool ContainsText(AccessRecordViewModel item, string text)
        {
            return item.PositionDisplayName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
