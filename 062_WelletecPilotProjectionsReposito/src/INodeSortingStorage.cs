/*
 * Holds sort state: it is written as a whole NodeSortStateS and read back by Guid.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface INodeSortingStorage
    {
        void SetNodeSortState(NodeSortStateS state);
        NodeSortStateS GetNodeSortState(Guid id);
    }
}
