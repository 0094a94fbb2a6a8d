/*
 * Implements node selection as a no-op, ignoring every requested id.
 */
using System;

namespace Welletec.Pilot.Client
{
    public class EmptySelectionService : ISelectNode
    {
        public void SelectNode(Guid objectId)
        {
        }
    }
}
