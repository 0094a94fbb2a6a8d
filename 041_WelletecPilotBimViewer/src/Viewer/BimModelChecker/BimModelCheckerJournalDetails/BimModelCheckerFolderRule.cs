/*
 * Filters check-result nodes by name for a filter control. A null or empty filter keeps every
 * node; otherwise a node is kept when its name contains the filter text, ignoring case.
 * ProvideValue returns the rule itself so XAML can create it inline.
 */
using System.Windows.Markup;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.BimModelCheckerJournalDetails
{
    public class BimModelCheckerFolderRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;
            
            var tableNode = (BimModelCheckerResultBase)obj;
            if (tableNode == null)
                return false;
            return ContainsText(tableNode, filter);
        }

        private bool ContainsText(BimModelCheckerResultBase objectNode, string text)
        {
            // Example: the filter "wall" keeps a node named "Exterior Walls".
            return objectNode.Name.IndexOf(text, System.StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
