/*
 * Extends the node selection manager with an INodeSelectionConfig holding checkability switches.
 */
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure
{
    public interface IOrgUnitNodeSelectionManager : INodeSelectionManager
    {
        INodeSelectionConfig Config { get; }
    }
}
