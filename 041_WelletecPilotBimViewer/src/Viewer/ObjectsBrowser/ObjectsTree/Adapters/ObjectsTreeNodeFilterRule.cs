/*
 * Filter rule for the objects tree that XAML can use inline, since ProvideValue returns the
 * instance itself. A node matches when its Title contains the filter text, compared
 * case-insensitively with the invariant culture. An empty or null filter matches every node.
 */
using System;
using System.Windows.Markup;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.Adapters
{
    public class ObjectsTreeNodeFilterRule : MarkupExtension, IFilterRule
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter)) return true;

            // A non-null object of another type makes this cast throw; only a null object reaches
            // the false return.
            var objectNode = (ObjectNodeViewModel) obj;
            if (objectNode == null) return false;

            return ContainsText(objectNode, filter);
        }

        private bool ContainsText(ObjectNodeViewModel objectNode, string text)
        {
            // For example, the filter "wall" matches the title "Exterior Wall".
            return objectNode.Title.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
