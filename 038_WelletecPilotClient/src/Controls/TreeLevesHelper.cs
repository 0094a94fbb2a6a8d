/*
 * Reduces a set of selected tree nodes to the topmost ones, dropping every node that has a
 * selected ancestor, and walks a node's descendants depth first. Nodes are grouped by depth, found
 * by following Parent links, and handled shallowest first, so each candidate is checked only
 * against nodes already kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Client.Controls
{
    public static class TreeLevesHelper
    {
        public static IEnumerable<T> GetRootParents<T>(IEnumerable<T> selectedItems) where T : ITreeNode
        {
            var groupedByLevel = selectedItems
                .Cast<T>()
                .GroupBy(item => GetLevel(item))
                .OrderBy(gr => gr.Key);

            // The shallowest level is kept whole because no selected node lies above it; an empty
            // input makes First throw.
            var result = new List<T>(groupedByLevel.First());

            foreach (var levelGroup in groupedByLevel.Skip(1))
            {
                foreach (var item in levelGroup)
                {
                    bool hasAncestorInResult = result.Any(x => IsInSubtree(item, x));

                    if (!hasAncestorInResult)
                        result.Add(item);
                }
            }

            return result;
        }


        private static bool IsInSubtree<T>(T item, T parent) where T : ITreeNode
        {
            for (T current = item; current != null; current = (T)current.Parent)
            {
                if (ReferenceEquals(current, parent))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the node itself plus every ancestor, so a root is level 1 and its child is level
        /// 2.
        /// </summary>
        private static int GetLevel(ITreeNode item)
        {
            ITreeNode current = item;
            int level = 0;

            while (current != null)
            {
                current = current.Parent;
                level++;
            }

            return level;
        }

        /// <summary>
        /// Post-order: each child's descendants get the action before the child does, and the
        /// starting node itself never gets it.
        /// </summary>
        public static void ForeachChild(this ITreeNode parent, Action<ITreeNode> action)
        {
            foreach (var child in parent.Children)
            {
                ForeachChild(child, action);
                action(child);
            }
        }
    }
}
