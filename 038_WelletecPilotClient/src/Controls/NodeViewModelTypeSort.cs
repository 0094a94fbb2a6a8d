/*
 * Ranks tree node view models by their exact runtime type, for ordering nodes. Smart folders rank
 * 0 and the object-like node kinds share 1, followed by the available-for-me node, the recycle bin
 * and the two search-result kinds at 2 through 5.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Controls.NavigationTreeView;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    internal static class NodeViewModelTypeSort
    {
        private static readonly Dictionary<Type, int> TypesInOrder = new Dictionary<Type, int>
        {
            {typeof (SmartFolderViewModel),                         0},
            {typeof (ObjectNodeViewModel),                          1},
            {typeof (ShortcutNodeViewModel),                        1},
            {typeof (NavigationTreeShortcutNodeViewModel),          1},
            {typeof (ReferenceBookObjectNodeViewModel),             1},
            {typeof (AvailableForMeNodeViewModel),                  2},
            {typeof (RecycleBinViewModel),                          3},
            {typeof (SearchResultsViewModel),                       4},
            {typeof (SearchResultsTreeViewModel),                   5},
        };
                     
        /// <summary>
        /// The lookup uses the exact type, so an unlisted subclass such as RootNodeViewModel gets
        /// -1 rather than the rank of its base type.
        /// </summary>
        public static int Get<T>(T node) where T : INodeViewModel
        {
            int value;
            return TypesInOrder.TryGetValue(node.GetType(), out value) ? value : -1;
        }
    }
}
