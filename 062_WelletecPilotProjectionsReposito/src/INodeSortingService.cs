/*
 * Sets and reads a sort direction and property name per node id, returning them as NodeSortStateS.
 * Listeners subscribe per node id and are handed a NodeSortStateS through Sort.
 */
using System;
using System.ComponentModel;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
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
