/*
 * Event-argument types for navigation changes. One carries only the new node. The other carries
 * the old and new current parent, the item that was selected before the change, and the navigation
 * type. All values are set once in the constructors.
 */
using Welletec.Pilot.VisualElements.Controls;
using System;

namespace Welletec.Pilot.Client.Controls
{
    public class NodeViewModelChangedEventArgs : EventArgs
    {
        public INodeViewModel NewValue { get; private set; }

        public NodeViewModelChangedEventArgs(INodeViewModel newValue)
        {
            NewValue = newValue;
        }
    }

    public class CurrentParentChangedEventArgs : EventArgs
    {
        public NavigationType NavigationType { get; private set; }
        public NodeViewModel OldValue { get; private set; }
        public NodeViewModel NewValue { get; private set; }
        public NodeViewModel OldSelectedItem { get; private set; }

        public CurrentParentChangedEventArgs(NodeViewModel oldValue, NodeViewModel newValue, NodeViewModel oldSelectedItem, NavigationType navigationType)
        {
            OldValue = oldValue;
            NewValue = newValue;
            OldSelectedItem = oldSelectedItem;
            NavigationType = navigationType;
        }
    }
}
