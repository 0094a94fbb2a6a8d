/*
 * Base for an entry in the list of selected positions: it holds the position id, the display name
 * and the manager that owns the list. Equality and hash code use only the position id. Two entries
 * for the same position are therefore equal whatever their names or concrete subclasses, so list
 * lookups and removals work by id.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector
{
    public abstract class SelectedPositionViewModelBase : PropertyChangedBase, IOrgUnitItemViewModel
    {
        protected SelectedPositionViewModelBase(int positionId, string positionDisplayName, ISelectedPositionsManager selectedPositionManager)
        {
            PositionId = positionId;
            DisplayName = positionDisplayName;
            SelectedPositionsManager = selectedPositionManager;
        }

        public string DisplayName { get; private set; }
        public int PositionId { get; private set; }

        public ISelectedPositionsManager SelectedPositionsManager { get; private set; }

        public override bool Equals(object obj)
        {
            var item = obj as SelectedPositionViewModelBase;
            return item != null && item.PositionId == PositionId;
        }

        public override int GetHashCode()
        {
            return PositionId.GetHashCode();
        }
    }
}
