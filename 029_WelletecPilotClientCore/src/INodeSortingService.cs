/*
 * Keeps a sort direction and property name for each node id and returns them as NodeSortStateS.
 * Listeners subscribe and unsubscribe per id, and a listener's Sort takes that state.
 */
using System;
using Welletec.Pilot.VisualElements.Tools;
using ListSortDirection = System.ComponentModel.ListSortDirection;

namespace Welletec.Pilot.ClientCore
{
    public interface INodeSortingListener
    {
        void Sort(NodeSortStateS state);
    }

    public interface INodeSortingService
    {
        void SetNodeSortState(Guid id, ListSortDirection direction, string propertyName);
        NodeSortStateS GetNodeSortState(Guid id);
        void Subscribe(Guid id, INodeSortingListener listener);
        void Unsubscribe(Guid id, INodeSortingListener listener);
    }
}
