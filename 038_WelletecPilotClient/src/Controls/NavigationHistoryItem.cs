/*
 * Pairs a parent node with the node selected under it; only the constructor sets either value.
 */
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Client.Controls
{
    public class NavigationHistoryItem
    {
        /// <summary>
        /// Holds the constructor's parent argument, not the selection.
        /// </summary>
        public NodeViewModel Item { get; private set; }

        public INodeViewModel Selected { get; private set; }

        public NavigationHistoryItem(NodeViewModel parent, INodeViewModel selected)
        {
            Item = parent;
            Selected = selected;
        }
    }
}
