/*
 * Turns a tree node into the path from its outermost non-root ancestor down to the node itself, so
 * Root > A > B becomes [A, B]; the walk stops at a root or at a parent that is not an
 * ISelectableTreeNode, and a non-node value gives null.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    public class NodeToParentsConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectableItem = value as ISelectableTreeNode;

            if (selectableItem == null)
                return null;
            var parents = new ObservableCollection<ISelectableTreeNode>();
            while (selectableItem != null && !selectableItem.IsRoot)
            {
                parents.Insert(0, selectableItem);
                selectableItem = selectableItem.Parent as ISelectableTreeNode;
            }

            return parents;
        }
    }
}
