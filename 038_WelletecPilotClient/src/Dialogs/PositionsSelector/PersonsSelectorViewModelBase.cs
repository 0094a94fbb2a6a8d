/*
 * Positions selector whose tree lists only positions that have a person assigned and has no groups
 * branch. It passes no config to the base, so the default one applies.
 */
using Welletec.Pilot.Client.SharingSettings;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure.Pilot;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector
{
    public abstract class PersonsSelectorViewModelBase : PositionsSelectorViewModelBase
    {
        protected PersonsSelectorViewModelBase(IProjectionsRepository repository, int rootId = 0)
            : base(repository, rootId)
        {
        }

        /// <summary>
        /// Called from the base constructor, so RootId and _repository are already set, but the
        /// body of any derived constructor has not run yet.
        /// </summary>
        protected override void BuildOrgStructure()
        {
            INOrganisationUnit rootPosition = _repository.GetOrganisationUnit(RootId);

            // The true flag makes each node drop deleted units and positions whose Person is not
            // above zero.
            RootNode = new OrgStructureNodeViewModel(rootPosition.Clone(), null, this, _repository, this, true);
        }
    }
}
