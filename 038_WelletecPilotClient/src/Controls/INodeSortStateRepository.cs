/*
 * Stores a sort direction and property name for each node identifier, and lets listeners subscribe
 * per node so that Sort can hand them a NodeSortStateS.
 */
using Welletec.Pilot.Common;
namespace Welletec.Pilot.Client.Controls
{
    using System;
    using System.ComponentModel;
    using VisualElements.Tools;

    public interface INodeSortingService
    {
        void SetNodeSortState(Guid id, ListSortDirection direction, string propertyName);

        NodeSortStateS GetNodeSortState(Guid id);

        /// <summary>
        /// A listener is registered for one node identifier, and Unsubscribe takes the same
        /// identifier and listener pair.
        /// </summary>
        void Subscribe(Guid id, INodeSortingListener listener);

        void Unsubscribe(Guid id, INodeSortingListener listener);
    }

    public interface INodeSortingListener
    {
        void Sort(NodeSortStateS state);
    }
}
