/*
 * Reduces a multi-selection of tree nodes to the topmost ones for removal, dropping any node that
 * lies under another selected node.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.MyAdmin
{
    public static class RemoveTreeNodesHelper
    {
        //Выделенные через Ctrl элементы не включаются в нескольких уровнях - должен остаться только самый высокий
        public static IEnumerable<INodeViewModel> ExcludeRedundantSelectedItemsForRemove(IEnumerable<INodeViewModel> selectedItems)
        {
            var sortedGroups =
                selectedItems.Cast<INodeViewModel>().GroupBy(item => { return GetLevel(item); })
                             .OrderBy<IGrouping<int, INodeViewModel>, int>(gr => gr.Key);
            // Every node in the shallowest group is kept. An empty selection makes First throw
            // InvalidOperationException.
            var excludedItemsUnderWhomExist = new List<INodeViewModel>(sortedGroups.First());
            foreach (var itemsOnLevel in sortedGroups.Skip(1))
            {
                foreach (var item in itemsOnLevel)
                {
                    // Groups run from shallowest to deepest, so every possible ancestor is decided
                    // first. For example, if A at depth 2 is selected along with its child B and
                    // an unrelated C at depth 3, B is dropped and A and C remain.
                    if (!excludedItemsUnderWhomExist.Any(x => IsInSubtree(item, x)))
                        excludedItemsUnderWhomExist.Add(item);
                }
            }
            return excludedItemsUnderWhomExist;
        }
        private static bool IsInSubtree(ITreeNode item, ITreeNode parent)
        {
            for (ITreeNode cur = item; cur != null; cur = cur.Parent)
            {
                if (cur == parent)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Depth counts the node itself, so a node with no parent has level 1 and its child has
        /// level 2.
        /// </summary>
        private static int GetLevel(ITreeNode item)
        {
            ITreeNode cur = item;
            int level = 0;
            while(cur != null)
            {
                cur = cur.Parent;
                level++;
            }
            return level;
        }
    }
}
