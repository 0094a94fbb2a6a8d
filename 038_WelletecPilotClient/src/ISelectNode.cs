/*
 * Selects a node by its object id.
 */
using System;

namespace Welletec.Pilot.Client
{
    public interface ISelectNode
    {
        void SelectNode(Guid objectId);
    }
}
