/*
 * Represents one entry in the list of whom a schedule is actual for. The entry is either a person
 * or an org unit, and PersonId holding the -1 sentinel tells them apart. The constructor stores
 * the person id and then calls UpdateExecutor. For a person, UpdateExecutor fills PersonName from
 * the repository. For an org unit, it takes the display name from the unit's title and the tooltip
 * from the title with its parent.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Controls.ObjectCard.CalendarItemObjectCard.ActualFor
{
    public class ActualForItem : OrgUnitItem
    {
        /// <summary>
        /// Sentinel meaning the item is not a person; any other value makes IsPersonItem true and
        /// sends UpdateExecutor down the person branch.
        /// </summary>
        private const int NOT_ASSIGNED_PERSON_ID = -1;

        public ActualForItem(IProjectionsRepository repository, IContextThreadDispatcher dispatcher,
            IOrgUnitsListManager orgUnitsListManager, int positionId = 0, int personId = NOT_ASSIGNED_PERSON_ID) :
            base(repository, dispatcher, orgUnitsListManager, positionId)
        {
            PersonId = personId;
            // Must follow the PersonId assignment, because UpdateExecutor chooses its branch from
            // PersonId.
            UpdateExecutor();
        }

        public override int PersonId { get; protected set; }
        
        public bool IsPersonItem => PersonId != NOT_ASSIGNED_PERSON_ID;
        
        protected override void UpdateExecutor()
        {
            // Person items return early, so Tooltip is set only for org unit items.
            if (PersonId != NOT_ASSIGNED_PERSON_ID)
            {
                PersonName = _repository.GetPerson(PersonId).ActualName();
                return;
            }
            
            var allOrgUnits = _repository.GetOrganisationUnits();
            var orgUnit = _repository.GetOrganisationUnit(_positionId);
            PersonName = OrganisationUtils.GetTitle(orgUnit, null);
            Tooltip = OrgUnitItemsAutocompleteProvider.GetOrgUnitTitleWithParent(_repository, orgUnit);
        }
    }
}
