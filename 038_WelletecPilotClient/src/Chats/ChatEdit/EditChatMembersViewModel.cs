/*
 * Member list for the chat dialog, built on the shared org-unit list view model. The
 * change-members command opens an org-unit picker with the current positions pre-checked. Any
 * selected groups are unwrapped into their members' main positions. The list is then brought in
 * line with the result by adding and removing items keyed by position id. The current user's
 * positions are shown checked and disabled in the picker.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Chats.ChatsList;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Core;
using ChatMembersDialogOptions = Welletec.Pilot.VisualElements.Dialogs.PositionDialogOption;

namespace Welletec.Pilot.Client.Chats.ChatEdit
{
    public class EditChatMembersViewModel : OrgUnitsListViewModel
    {
        public EditChatMembersViewModel(IViewModelContext viewModelContext)
            : base(null, null, viewModelContext.ObjectCardContext, false, new OrgUnitAttributeConfiguration(Resources.SelectionOfMembers, Resources.ChangeMembersList))
        {
            AttributeTitle = Resources.Members;
        }

        public override string ShowExecutorListCommandHint => Resources.ChangeMembersList;

        protected override void ShowExecutorList()
        {
            var options = new ChatMembersDialogOptions(_attributeConfiguration.DialogCaption, Resources.SelectString, true)
            {
                AllowDepartmentChecking = false,
                CheckedOrgUnits = OrgUnitItems.Select(e => e.PositionId),
                CheckedDisabledOrgUnits = _repository.CurrentPerson().Positions,
                ShowGroups = true
            };
            // Materialized once so the picker runs only one time. An empty selection returns below
            // and leaves the list unchanged.
            var selected = _dialogService.ShowOrganisationUnitsPickerDialog(_repository, options).ToList();

            if (!selected.Any())
                return;

            var selectedPositions = SelectPositionsAndUnwrapGroups(_repository, selected);
            // Both lists are materialized before the collection is modified, because the lazy
            // Where filters below are evaluated while items are being added and removed. For
            // example, old positions {5, 7} and a selection {7, 9} add 9 and remove 5, and leave 7
            // untouched.
            var oldExecutors = _orgUnitItemsCollection.OrgUnitItems.OfType<OrgUnitItem>().ToList();
            // These models are used only for their position ids; the items actually added are
            // created again in the loop below.
            var newExecutorModels = selectedPositions.Select(x => CreateOrgUnitItem(x, isDisplayDepartment: true)).ToList();

            IEnumerable<OrgUnitItem> executorsToRemove = oldExecutors.Where(x => newExecutorModels.All(y => y.PositionId != x.PositionId));
            IEnumerable<OrgUnitItem> executorsToAdd = newExecutorModels.Where(x => oldExecutors.All(y => y.PositionId != x.PositionId));

            foreach (var newExecutor in executorsToAdd)
            {
                var orgUnitItem = CreateOrgUnitItem(newExecutor.PositionId, true);
                _orgUnitItemsCollection.AddOrgUnitItem(orgUnitItem);
            }

            foreach (var executorToRemove in executorsToRemove)
            {
                _orgUnitItemsCollection.Remove(executorToRemove);
            }

            Invalidate();
        }

        /// <summary>
        /// Turns a mix of position and group ids into a set of distinct position ids. A position
        /// adds itself. A group adds the main position of each of its persons who has any
        /// positions. Any other kind throws NotSupportedException. For example, position 3 plus a
        /// group of person A (main position 3) and person B (no positions) gives {3}.
        /// </summary>
        internal static IEnumerable<int> SelectPositionsAndUnwrapGroups(IProjectionsRepository repository, IEnumerable<int> orgUnits)
        {
            var result = new HashSet<int>();
            foreach (var orgUnitId in orgUnits)
            {
                var orgUnit = repository.GetOrganisationUnit(orgUnitId);
                switch (orgUnit.Kind)
                {
                    case OrgUnitKind.Position:
                        result.Add(orgUnitId);
                        break;
                    case OrgUnitKind.Group:
                        foreach (var personId in orgUnit.GroupPersons)
                        {
                            var person = repository.GetPerson(personId);
                            if (person.Positions.Any())
                                result.Add(person.MainPosition());
                        }
                        break;
                    default:
                        throw new System.NotSupportedException(orgUnit.Kind.ToString());
                }
            }
            return result;
        }
    }
}
