/*
 * Filters lists of object versions by text: a row matches when the filter occurs, ignoring case,
 * in its model part name or its creator.
 */
using System;
using System.Windows.Markup;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.BimViewer.Tools
{
    public class ObjectVersionFilterRule : MarkupExtension, IFilterRule
    {
        /// <summary>
        /// Returning itself lets the rule be declared inline in XAML as a markup extension.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// An empty filter matches every row, and a null row never matches.
        /// </summary>
        public bool Matches(object obj, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;
            var objectNodeViewModel = (ObjectVersionModel)obj;
            if (objectNodeViewModel == null)
                return false;

            return ContainsText(objectNodeViewModel, filter);
        }

        private bool ContainsText(ObjectVersionModel objectNode, string text)
        {
            return objectNode.ModelPartName.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1 ||
                   objectNode.Creator.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
