/*
 * Declares separate switches for whether positions and departments can be checked.
 */
namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure
{
    public interface INodeSelectionConfig
    {
        bool IsPositionCheckable { get; }
        bool IsDepartmentCheckable { get; }
    }
}
