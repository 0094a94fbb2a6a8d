/*
 * Collapses or expands ITreeNode hierarchies by writing ShowChildren, walking the Children
 * collections. Nothing here raises events itself.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Theme.Tools
{
    public static class TreeNodeHelper
    {
        /// <summary>
        /// The selected node keeps its own ShowChildren state. Only its children and every node
        /// below them are collapsed, using an explicit stack instead of recursion.
        /// </summary>
        public static void CollapseExceptOneLevel(ITreeNode selectedItem)
        {
            foreach (var item in selectedItem.Children)
            {
                var itemStack = new Stack<ITreeNode>();
                itemStack.Push(item);

                while (itemStack.Any())
                {
                    var treeNode = itemStack.Pop();

                    treeNode.ShowChildren = false;

                    foreach (var nextTreeNode in treeNode.Children)
                    {
                        itemStack.Push(nextTreeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Each call opens the shallowest collapsed level that has children. For example, if the
        /// root is collapsed and recursive is true, the root and its collapsed children with
        /// children are both opened before returning.
        /// </summary>
        public static void ExpandTreeItemsByLevel(ITreeNode itemToExpand, bool recursive = true)
        {
            if (!itemToExpand.ShowChildren && itemToExpand.HasChildren)
            {
                itemToExpand.ShowChildren = true;

                if (!recursive)
                {
                    return;
                }
            }

            // Stays true only when no child needed expanding, which is the signal to descend one
            // level deeper.
            var nodeContainsExpandedItem = true;

            foreach (var childTreeNode in itemToExpand.Children)
            {
                if (childTreeNode != null && !childTreeNode.ShowChildren && childTreeNode.HasChildren)
                {
                    nodeContainsExpandedItem = false;

                    childTreeNode.ShowChildren = true;
                }
            }

            // Stops after opening one level of children, so repeated calls reveal the tree
            // gradually.
            if (!nodeContainsExpandedItem)
                return;

            foreach (var treeNode in itemToExpand.Children)
            {
                ExpandTreeItemsByLevel(treeNode, recursive);
            }
        }
    }
}
