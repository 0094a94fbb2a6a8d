using System;

namespace Welletec.Pilot.Theme.Controls
{
    public static class TreeNodeExtensions
    {
        /// <summary>
        /// Expands the node passed as a parameter and all its descendants.
        /// </summary>
        public static void ExpandAll(this ITreeNode root)
        {
            // Children are handled before their parent, and the root is expanded too.
            ForEachNode(root, node => node.ShowChildren = true);
        }

        /// <summary>
        /// Collapses all descendants of the node passed as a parameter.
        /// </summary>
        public static void CollapseAll(this ITreeNode root)
        {
            // The root itself keeps its state; only descendants are collapsed.
            foreach (var child in root.Children)
            {
                child.ShowChildren = false;
                ForEachNode(child, node => node.ShowChildren = false);
            }
        }

        /// <summary>
        /// Visits nodes post-order, so children are visited before their parent. A null parent
        /// throws, and null Children is treated as a leaf.
        /// </summary>
        private static void ForEachNode(ITreeNode parent, Action<ITreeNode> action)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            if (parent.Children != null)
            {
                foreach (var node in parent.Children)
                {
                    ForEachNode(node, action);
                }
            }

            action(parent);
        }
    }
}
