/*
 * Card view model for an org-unit attribute that keeps Value and the list of positions
 * synchronized in both directions. Value writes reload the list from an int[] of position ids.
 * List changes write the current position ids back to Value, or null when none remain. Both
 * directions run through the same ReentrancyBoundary instance. The constructor applies the
 * read-only flag and then the initial value, after the base constructor has already built and
 * wired the list.
 */
using Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.DependenciesInterfaces;
using Welletec.Pilot.ClientCore.ObjectCard.ReferenceBook;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits.Controls
{
    internal sealed class OrgUnitCardControlViewModel : BaseOrgUnitCardControlViewModel<OrgUnitsListViewModel>
    {
        private readonly ReentrancyBoundary _boundary = new ReentrancyBoundary();

        public OrgUnitCardControlViewModel(INAttribute attribute,
            IReadOnlyDictionary<string, DValue> initAttrsSource,
            INType type,
            object initValue,
            bool isReadOnly,
            IObjectCardViewModelContext viewModelContext,
            IObjectCardAutoComplete autoComplete,
            bool editMode)
            : base(attribute, initAttrsSource, type, initValue, isReadOnly, viewModelContext, autoComplete, editMode)
        {
            // Applies the card's starting read-only flag to the list; later changes arrive through
            // OnIsReadonlyChanged.
            ItemsListViewModel.IsReadonly = isReadOnly;
            SetValue(initValue);
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);

            // Runs after base.SetValue, which has already rebuilt the list unless the write came
            // from the list. With clearExisting true, this reload empties the whole collection
            // first and then loads the ids.
            _boundary.NoReentrancy(() =>
            {
                // Only an int[] is read here; any other type, null included, leaves the list empty
                // after the clear.
                var orgUnitsIds = value as int[] ?? new int[0];
                ItemsListViewModel.LoadOrgUnits(orgUnitsIds, true);
            });
        }

        protected override void OnExecutorCollectionItemsCollectionChanged(object sender, EventArgs e)
        {
            _boundary.NoReentrancy(() =>
            {
                // Takes the PositionId of each OrgUnitItem in collection order; items at positions
                // 3 and 9 make Value {3, 9}.
                var orgUnitIds = ItemsListViewModel.OrgUnitItems.Select(x => x.PositionId).ToArray();
                // An empty list stores null, not an empty array.
                Value = orgUnitIds.Any() ? orgUnitIds : null;
            });
        }

        protected override OrgUnitsListViewModel CreateItemsListViewModel()
        {
            var config = Attribute.ParsedConfiguration().OrgUnitAttributeConfiguration;
            // A null collection makes the list create and own its own collection. True is passed
            // as allowShowingCurrentPerson, and the configuration comes from the attribute's
            // parsed settings.
            return new OrgUnitsListViewModel(null,
                _viewModelContext,
                true,
                config)
            {
                AttributeTitle = Attribute.Title,
                AttributeIsObligatory = Attribute.Obligatory
            };
        }

        protected override void OnIsReadonlyChanged()
        {
            // Keeps the list's read-only flag, and with it the availability of its commands, in
            // step with the card.
            ItemsListViewModel.IsReadonly = IsReadOnly;
        }
    }
}
