/*
 * A filter usable from XAML that matches a tree item when its Name or Description contains the
 * filter text, ignoring case under the invariant culture.
 */
using System;
using System.Windows.Markup;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ConditionsWizard.View
{
    class ConditionsWizardFilterRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns the instance itself, so markup can declare the rule inline.
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            // A null or empty filter matches every item.
            if (string.IsNullOrEmpty(filter))
                return true;

            // A null object casts to null and is rejected; an object of another type throws
            // InvalidCastException.
            var item = (IExportConditionItem)obj;
            if (item == null)
                return false;

            return ContainsText(item, filter);
        }

        private bool ContainsText(IExportConditionItem objectNode, string text)
        {
            return objectNode.Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1 || objectNode.Description.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
