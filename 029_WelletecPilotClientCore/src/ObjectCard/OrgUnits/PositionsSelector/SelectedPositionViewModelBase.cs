/*
 * Base view model for a selected position in a list. Its display name and content come either from
 * the repository or from a name supplied by the caller. Two items are equal when they refer to the
 * same position id, so sets and list lookups treat them as duplicates.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector
{
    public abstract class SelectedPositionViewModelBase: PropertyChangedBase, IOrgUnitItemViewModel
    {
        protected SelectedPositionViewModelBase(int positionId, IProjectionsRepository repository, ISelectedPositionsManager selectedPositionManager)
        {
            PositionId = positionId;
            // Two repository lookups: the unit itself, then the person on it, which may be null.
            var position = repository.GetOrganisationUnit(positionId);
            var person = repository.GetPersonOnOrganisationUnit(position.Id);
            DisplayName = OrganisationUtils.GetTitle(position, person);
            // With no person, the content is just the title string; otherwise it is a view model
            // that carries the person's name and the position title.
            DisplayContent = person == null ? DisplayName : new PersonOnPositionViewModel(position, person);
            SelectedPositionsManager = selectedPositionManager;
        }

        /// <summary>
        /// Makes no repository calls; the given name serves as both the display name and the
        /// content.
        /// </summary>
        protected SelectedPositionViewModelBase(int positionId, string positionDisplayName, ISelectedPositionsManager selectedPositionManager)
        {
            PositionId = positionId;
            DisplayName = positionDisplayName;
            DisplayContent = positionDisplayName;
            SelectedPositionsManager = selectedPositionManager;
        }

        public string DisplayName { get; }
        public object DisplayContent { get; }
        public int PositionId { get; }

        public ISelectedPositionsManager SelectedPositionsManager { get; }

        /// <summary>
        /// Only PositionId is compared, so items built by different constructors or with different
        /// managers still compare equal. GetHashCode uses the same id to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var viewModel = obj as SelectedPositionViewModelBase;
            return viewModel != null && viewModel.PositionId == PositionId;
        }

        public override int GetHashCode()
        {
            return PositionId.GetHashCode();
        }
    }
}
