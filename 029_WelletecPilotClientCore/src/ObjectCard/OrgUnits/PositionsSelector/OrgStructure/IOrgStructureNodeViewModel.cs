/*
 * Extends the tree node view model with an integer Id.
 */
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure
{
    public interface IOrgStructureNodeViewModel : INodeViewModel
    {
        int Id { get; } 
    }
}
