/*
 * Reduces a selection of tree nodes to its topmost members. Nodes are grouped by depth and the
 * shallowest group is kept whole. Each deeper node is added only if no kept node is the node
 * itself or one of its ancestors. Depth comes from counting Parent links, and ancestry from
 * walking Parent upward. ForeachChild visits descendants depth-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    public static class TreeLevesHelper
    {
        /// <summary>
        /// Возвращает список родительских итемов из выбранных
        /// Родители выше уровнем (level )
        /// В случае, если среди выбранных есть родитель и его дочерний итем,
        /// будет возвращен только родительский
        /// </summary>
        /// <returns>Итемы с минимальным уровнем без несвязанных ребенок-родитель-ребенок</returns>
        public static IEnumerable<T> GetRootParents<T>(IEnumerable<T> selectedItems)
            where T : INodeViewModel
        {
            var puttedLevels = from item in selectedItems.Cast<T>()
                               group item by GetLevel(item)
                into gr
                               orderby gr.Key
                               select gr;


            // First() throws on an empty selection.
            var result = new List<T>(puttedLevels.First());


            foreach (var gr in puttedLevels.Skip(1))
            {
                foreach (T item in gr)
                {
                    // Example: with A at level 1, and A's child B and an unrelated C at level 2, A
                    // and C are kept and B is skipped.
                    if (result.Any(x => IsInSubtree(item, x)))
                        continue;

                    result.Add(item);
                }
            }
            

            return result;
        }

        private static bool IsInSubtree<T>(T item, T parent) where T : INodeViewModel
        {
            var current = item;

            while (current != null)
            {
                if ((object)current == (object)parent)
                    return true;

                // Each ancestor must also be a T for this cast to succeed; a null Parent ends the
                // walk.
                current = (T)current.Parent;
            }

            return false;
        }

        private static int GetLevel(INodeViewModel item)
        {
            ITreeNode current = item;
            var level = 0;

            while (current != null)
            {
                current = current.Parent;
                // The node itself is counted, so a root has level 1.
                level++;
            }

            return level;
        }
        
        public static void ForeachChild(this INodeViewModel parent, Action<INodeViewModel> action)
        {
            foreach (var child in parent.Children.OfType<INodeViewModel>())
            {
                // Recursing before invoking makes this post-order: the deepest nodes get the
                // action before their parents.
                child.ForeachChild(action);
                action.Invoke(child);
            }
        }
    }
}
